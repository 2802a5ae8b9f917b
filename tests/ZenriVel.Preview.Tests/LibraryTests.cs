using System.Xml;
using SkiaSharp;
using System.Xml.Linq;
using Xunit;
using ZenriVel.DotNetShared;
using ZenriVel.Stubs;

namespace ZenriVel.Preview.Tests;

/// <summary>
/// One test for each thing the library does, through its own classes.
/// </summary>
public class LibraryTests
{
    private static string SamplePreviewsFile => Path.Combine(TestSetup.RepoRoot, "examples", "data", "Previews", PreviewCollections.PreviewFileName);

    private static string TempFile(string name) => Path.Combine(TestSetup.DataDirectory, "files", name);

    /// <summary>A laid-out prop of every registered shape, in each string type the shape accepts.</summary>
    internal static IEnumerable<PropClass> EveryShape()
    {
        TestSetup.Init();
        foreach (string name in PreviewCollections.Shapes.PropDialogShapeNames)
        {
            foreach (var stringType in new[] { PropStringType.RGB, PropStringType.Traditional })
            {
                var prop = new PropClass(null) { Name = name, StringType = stringType, ShapeName = name, DeviceType = LORDeviceType.LOR };
                if (stringType == PropStringType.Traditional)
                    (prop.TraditionalType, prop.TraditionalColors) = (PropTraditionalType.Multicolor_string_1_ch, "Red");
                var parms = name switch
                {
                    "Tree 360 panels" => new[] { 0, 4, 3 },
                    "Circles Nested" => new[] { 2, 16, 8 },
                    "Stars Nested" => new[] { 20, 10 },
                    _ => Array.Empty<int>()
                };
                for (var i = 0; i < parms.Length; i++)
                    prop.SetParm(i, parms[i]);
                prop.StartLocation = prop.ShapeObject.StartLocations.FirstOrDefault() ?? "n/a";
                if (prop.ShapeObject is IShapeCustom custom)
                    custom.CustomGrid.SetGrid("1,0,2;0,3,0;1001,0,4");
                if (!string.IsNullOrEmpty(prop.ShapeObject.CheckForErrors()))
                    continue;
                prop.Init();
                prop.UpdateChannelGrid(true);
                prop.Update();
                yield return prop;
            }
        }
    }

    [Fact]
    public void ShapeRegistry_RegistersEveryShapeByItsDisplayName()
    {
        TestSetup.Init();
        var shapes = PreviewCollections.Shapes;
        var shapeTypes = typeof(ShapeBase).Assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(ShapeBase))).ToList();

        Assert.Equal(shapeTypes.Count, shapes.PropDialogShapeNames.Length);
        Assert.True(shapes.TryGetValue("Candycane-Left", out var type) && type == typeof(ShapeCandycane__Left));
        Assert.True(shapes.TryGetValue("Lines-Connected", out type) && type == typeof(ShapeLines__Connected));
        Assert.True(shapes.TryGetValue("Hidden", out type) && type == typeof(ShapeHidden));
        Assert.True(shapes.TryGetValue("Tree 360 up&over", out _));
        Assert.Equal("Custom", shapes.CustomShapeName);
        Assert.Equal("Advanced", shapes.AdvancedShapeName);
        Assert.Equal("Picture", shapes.PictureShapeName);
    }

    [Fact]
    public void LayOutProp_EveryShapeGivesNodesInsideItsBufferAndBoundary()
    {
        var laidOut = 0;
        foreach (var prop in EveryShape())
        {
            Assert.NotEmpty(prop.NodeList);
            Assert.Equal(prop.NodeList.Sum(n => n.ScreenCoords.Count), prop.TotalBulbs);
            foreach (var node in prop.NodeList)
            {
                Assert.Equal(prop.ChannelsPerNode, node.ChannelCount);
                Assert.All(node.BufferPoints, p => Assert.True(p.X >= 0 && p.X < prop.BufferWi && p.Y >= 0 && p.Y < prop.BufferHt, prop.Name));
                Assert.All(node.ScreenCoords, p => Assert.True(p.ScreenX >= prop.BoundaryLeft && p.ScreenX <= prop.BoundaryRight
                                                               && p.ScreenY >= prop.BoundaryBottom && p.ScreenY <= prop.BoundaryTop, prop.Name));
            }

            laidOut++;
        }

        Assert.True(laidOut > PreviewCollections.Shapes.PropDialogShapeNames.Length);

        var matrix = TestSetup.Matrix("m", 4, 10);
        Assert.Equal((40, 4, 10, 10), (matrix.NodeCount, matrix.BufferWi, matrix.BufferHt, matrix.ShapeObject.NodesPerString[0]));
        Assert.Equal(40, matrix.TotalBulbs);

        var advanced = new PropClass(null) { Name = "adv", StringType = PropStringType.RGB, ShapeName = "Advanced", DeviceType = LORDeviceType.LOR };
        ((IShapeCustom)advanced.ShapeObject).CustomGrid.SetGrid("1,1,2;0,2,1");
        advanced.Init();
        Assert.Equal((2, 5), (advanced.NodeCount, ((ShapeFreeform)advanced.ShapeObject).MinLinePoints));

        var arch = TestSetup.Prop("arch", "Arch Opposing Strings", PropStringType.RGB, LORDeviceType.LOR, 2, 3);
        Assert.Equal(Enumerable.Range(0, 6), arch.NodeList.OrderBy(n => n.ScreenCoords[0].ScreenX).Select(n => n.BufferX));

        // Four strands over 270 degrees: the first two stand at -135 and -67.5 degrees.
        var tree = TestSetup.Prop("tree", "Tree 270", PropStringType.RGB, LORDeviceType.LOR, 4, 10);
        var bottomX = tree.NodeList.Where(n => n.BufferY == 0).OrderBy(n => n.BufferX).Select(n => n.ScreenCoords[0].ScreenX).ToArray();
        Assert.Equal(Math.Sin(-0.75 * Math.PI) / Math.Sin(-0.375 * Math.PI), bottomX[0] / bottomX[1], 3);
    }

    [Fact]
    public void ShapeDiagram_EveryShapeDrawsIntoAPng()
    {
        foreach (var prop in EveryShape())
        {
            if (prop.ShapeObject is ShapePicture picture)
                picture.Picture = LoadImage(SampleBackgroundBase64());

            using var bitmap = new SKBitmap(200, 200);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                prop.ShapeObject.PaintShapeDiagram(canvas, 200, 200);
            }

            Assert.True(bitmap.Pixels.Any(p => p != SKColors.White), prop.Name + " drew nothing");
            using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            Assert.True(png.Size > 0);
        }
    }

    [Fact]
    public void MoveRotateScale_MovesScreenPointsAndBoundaries()
    {
        var prop = TestSetup.Matrix("m", 4, 10);
        var (left, right, bottom, top) = (prop.BoundaryLeft, prop.BoundaryRight, prop.BoundaryBottom, prop.BoundaryTop);
        var firstPoint = prop.NodeList[0].ScreenCoords[0];
        var (x0, y0) = (firstPoint.ScreenX, firstPoint.ScreenY);

        prop.MoveBy(0.25f, -0.1f);
        Assert.True(prop.HasMoved);
        Assert.Equal(left + 0.25f, prop.BoundaryLeft, 4);
        Assert.Equal(top - 0.1f, prop.BoundaryTop, 4);
        Assert.Equal(x0 + 0.25f, prop.NodeList[0].ScreenCoords[0].ScreenX, 4);

        prop.ScaleBy(prop.CenterX, prop.CenterY, 2, 1);
        Assert.True(prop.HasScaled);
        Assert.Equal((right - left) * 2, prop.BoundaryWidth, 4);
        var flat = TestSetup.Matrix("f", 2, 5);
        flat.ScaleBy(0, 0, 0, 0);
        flat.ScaleBy(0, 0, 1000, 1000);
        Assert.True(flat.BoundaryWidth > 0);

        prop.RotateBy(prop.CenterX, prop.CenterY, Math.PI / 2);
        Assert.Equal((right - left) * 2, prop.BoundaryHeight, 3);
        Assert.Equal(top - bottom, prop.BoundaryWidth, 3);

        var other = TestSetup.Matrix("n", 2, 10);
        var group = TestSetup.Group("g", PropGroupArrangement.Horizontal, prop, other);
        group.UpdateGroup(false);
        var groupLeft = group.BoundaryLeft;
        group.MoveBy(-0.5f, 0);
        Assert.Equal(groupLeft - 0.5f, group.BoundaryLeft, 4);
        Assert.True(other.HasMoved);
        group.RotateBy(0, 0, Math.PI / 2);
        Assert.Equal(Math.Min(prop.BoundaryLeft, other.BoundaryLeft), group.BoundaryLeft, 4);
    }

    [Fact]
    public void PropChannels_NodesCarryTheChannelsTheGridNames()
    {
        var prop = TestSetup.Matrix("m", 4, 10);
        prop.ChannelGrid = PropClass.LORChannelString(1, 0x0A, 5, 30, "Blue");
        prop.Update();

        Assert.Equal("Aux A,0A,5,34,,Blue", prop.ChannelInfo.ChannelList[0].SerializedString("{0},{1:X2},{2},{3},{4},{5}"));
        Assert.Equal("LOR Aux A, Unit 0A, Ch 5", prop.ChannelInfo.StartChannelDescription);
        Assert.Equal("LOR Aux A Unit 0A Circuit 5", prop.FirstChannel.ToString());
        prop.FindChannel(LORDeviceType.LOR, 1, 0x0A, 35, out var node, out var index);
        Assert.Equal((1, 1, 0), (node.StringNum, node.PixelNumber, index));
        Assert.Equal(120, prop.GetAllChannels(TextUtils.Channel2String).Distinct().Count());
        Assert.Equal("L1.0A.125", TextUtils.Channel2String(prop.NextAvailableChannel()));

        prop.SetChannelAlias(0, 0, "Corner");
        Assert.Equal("Corner", prop.GetChannelName(prop.NodeList.First(n => n.BufferX == 0 && n.BufferY == 0), 0, true));
        Assert.Contains("u0Ac5", prop.ChannelLayoutHtml(true));

        prop.SetLorUnitId(3);
        prop.SetLorNetwork(2);
        Assert.Equal("L2.03.5", TextUtils.Channel2String(prop.FirstChannel));

        prop.SetDmxUniverse(7);
        Assert.Equal(LORDeviceType.DMX, prop.DeviceType);
        Assert.Equal("DMX Universe 7, Ch 5", prop.ChannelInfo.StartChannelDescription);
        Assert.Equal(7, prop.FirstChannel.NetworkNumber);

        prop.DeviceType = LORDeviceType.LOR;
        prop.ChannelGrid = PropClass.LORChannelString(0, 0, 1, 30);
        prop.Init();
        Assert.Equal("Invalid LOR unit id on row 1", prop.ChannelInfo.ValidateChannelGrid());
    }

    [Fact]
    public async Task LoadPreviews_ReadsPropsGroupsLegacyMapsAndBackground()
    {
        var preview = await LoadSample();

        Assert.Equal("Front Yard", preview.Name);
        Assert.Equal(new[] { "Mega Tree", "Arch 1", "Matrix", "Matrix Face" }, preview.Props.Select(p => p.Name));
        var tree = preview.Props.First();
        Assert.Equal(("Tree 360 spiral", 8, 50, "GRB order"), (tree.ShapeName, tree.GetParm(0), tree.GetParm(1), tree.RgbOrder));
        Assert.Equal(1200, tree.TotalChannels);
        Assert.Equal("Top half", tree.MotionRowDefaults.Single().Name);
        Assert.Equal(SKRect.Create(0, 0, 100, 50), tree.MotionRowDefaults[0].Subregion.SubregionPct);
        var arch = preview.Props.ElementAt(1);
        Assert.Equal("L0.02.1", TextUtils.Channel2String(arch.FirstChannel));
        Assert.True(arch.TryGetChannelAlias(0, 0, out var alias) && alias == "Arch left");
        Assert.Equal(new[] { "Mega Tree", "Arch 1", "Matrix" }, preview.Groups.Single().MemberList.Select(m => m.PropOrGroup.Name));
        Assert.Same(arch, preview.LegacyMapping.Single().PreviewProp);
        Assert.Equal((8, 4), (preview.BackgroundImage!.FirstImage!.Width, preview.BackgroundImage.FirstImage.Height));
    }

    [Fact]
    public async Task SavePreviews_LoadSaveLoadGivesTheSameFile()
    {
        var preview = await LoadSample();
        preview.OnPropsChanged(EventArgs.Empty);
        Assert.True(PreviewCollections.Previews.UnsavedChanges);

        PreviewCollections.Save(new LORResult());
        Assert.False(PreviewCollections.Previews.UnsavedChanges);
        var saved = File.ReadAllText(TestSetup.PreviewsFile);

        File.SetLastWriteTimeUtc(TestSetup.PreviewsFile, DateTime.UtcNow.AddMinutes(1));
        await PreviewCollections.Previews.ReloadIfChangedAsync(null, CancellationToken.None);
        Assert.NotSame(preview, PreviewCollections.Previews.Single());
        PreviewCollections.Save(new LORResult());
        Assert.Equal(saved, File.ReadAllText(TestSetup.PreviewsFile));
    }

    [Fact]
    public async Task ReloadOnChange_AnOutsideWriteReloadsAfterASecond()
    {
        await LoadSample();
        PreviewCollections.CreateWatcher();
        try
        {
            File.WriteAllText(TestSetup.PreviewsFile, File.ReadAllText(SamplePreviewsFile).Replace("Front Yard", "Back Yard"));
            await Task.Delay(300);
            Assert.Equal("Front Yard", PreviewCollections.Previews.Single().Name);

            for (var wait = 0; wait < 50 && PreviewCollections.Previews.Single().Name != "Back Yard"; wait++)
                await Task.Delay(100);
            Assert.Equal("Back Yard", PreviewCollections.Previews.Single().Name);
        }
        finally
        {
            PreviewCollections.Dispose();
        }
    }

    [Fact]
    public void ImportPreviewFile_ReturnsTheLastPreviewInitialised()
    {
        TestSetup.Init();
        var imported = PreviewCollections.OpenPreviewImportFile(SamplePreviewsFile)!;
        Assert.Equal(4, imported.Props.Count);
        Assert.Equal(1200, imported.Props.First().NodeList.Sum(n => n.Channels.Count(c => c.DeviceType == LORDeviceType.LOR)));

        var file = TempFile("two.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "<root><PreviewClass id='a' Name='A'/><PreviewClass id='b' Name='B'/></root>");
        Assert.Equal("B", PreviewCollections.OpenPreviewImportFile(file)!.Name);
        File.WriteAllText(file, "<root><PropClass/></root>");
        Assert.Null(PreviewCollections.OpenPreviewImportFile(file));
    }

    [Fact]
    public void Export_WritesThePreviewAndTheDistinctPropsThenGroups()
    {
        var (a, b) = (TestSetup.Matrix("a", 2, 5), TestSetup.Matrix("b", 3, 5));
        var group = TestSetup.Group("g", PropGroupArrangement.Horizontal, a, b);
        var preview = TestSetup.Preview(a, b, group);
        var result = new LORResult();

        var file = TempFile("export.xml");
        preview.ExportFile(file, result);
        var exported = PreviewCollections.OpenPreviewImportFile(file)!;
        Assert.Equal(new[] { "a", "b" }, exported.Props.Select(p => p.Name));
        Assert.Equal("g", exported.Groups.Single().Name);

        var count = preview.ExportPropFile(file, new PropOrGroupBase[] { group, a }, result);
        Assert.Equal(3, count);
        Assert.Equal(new[] { "PropClass", "PropClass", "PropGroup" }, XDocument.Load(file).Root!.Elements().Select(e => e.Name.LocalName));
    }

    [Fact]
    public async Task PreviewTags_ComeFromTheServerThroughTheOfflineCache()
    {
        TestSetup.Init();
        var (server, url) = TestSetup.StartWebServer();
        LORPath.LORServer = url;
        LORPath.OfflineDirectory = Path.Combine(TestSetup.DataDirectory, "offline-" + Guid.NewGuid());
        var expected = new[] { "Arches", "Candy Canes", "Mega Tree", "Roofline", "Windows", "Yard" };
        try
        {
            await PreviewCollections.PreviewTags.DownloadDataAsync(CancellationToken.None);
            Assert.Equal(expected, PreviewCollections.PreviewTags.Tags);
        }
        finally
        {
            server.Kill();
            server.WaitForExit();
        }

        await PreviewCollections.PreviewTags.DownloadDataAsync(CancellationToken.None);
        Assert.Equal(expected, PreviewCollections.PreviewTags.Tags);
    }

    [Fact]
    public void Groups_ArrangeMembersAndFlagCircularGroups()
    {
        var (a, b) = (TestSetup.Matrix("a", 4, 10), TestSetup.Matrix("b", 2, 5));
        var horizontal = TestSetup.Group("h", PropGroupArrangement.Horizontal, a, b);
        var vertical = TestSetup.Group("v", PropGroupArrangement.Vertical, a, horizontal);
        var preview = TestSetup.Preview(a, b);
        preview.AddGroups(new List<PropGroup> { vertical, horizontal });

        Assert.Equal((6, 10, 50), (horizontal.BufferWi, horizontal.BufferHt, horizontal.NodeCount));
        Assert.Equal((6, 20, 90), (vertical.BufferWi, vertical.BufferHt, vertical.NodeCount));
        Assert.Equal(new[] { vertical, horizontal }, preview.GetParentGroups(a));
        Assert.Equal(new[] { vertical, horizontal }, preview.GetParentGroups(b));
        Assert.Contains("<td>Group:</td><td>h</td>", horizontal.ChannelLayoutHtml(false));

        var clone = preview.CloneGroup(vertical, "v", new Dictionary<string, PropOrGroupBase>());
        Assert.Equal("v 2", clone.Name);
        Assert.Equal((vertical.BufferWi, vertical.BufferHt), (clone.BufferWi, clone.BufferHt));
        Assert.DoesNotContain(a, clone.PropList);
        Assert.Equal(2, ((PropGroup)clone.MemberList[1].PropOrGroup).MemberList.Count);

        horizontal.AddMember(vertical);
        var error = Assert.Throws<Exception>(() => PreviewClass.UpdateGroups(preview.Groups, false));
        Assert.Contains("circular", error.Message);
        Assert.True(horizontal.HasCycle && vertical.HasCycle);
        Assert.Contains("Group 'h' has a circular definition", preview.GetOtherWarnings());
    }

    [Fact]
    public void SubProps_AttachToTheirMaster()
    {
        var master = TestSetup.Matrix("master", 10, 20, LORDeviceType.DMX);
        var sub = TestSetup.Matrix("face", 2, 20, LORDeviceType.DMX);
        sub.MasterPropId = master.Id;
        var preview = TestSetup.Preview(master, sub);

        Assert.Equal(new[] { master, sub }, master.PropList);
        Assert.Equal(new[] { master }, preview.MasterProps);
        Assert.Equal(new[] { sub }, preview.SubProps);
        Assert.True(master.HasAllChannels(sub));
        Assert.Equal(Enumerable.Range(0, 120), sub.SubPropChannelMap);
        Assert.Empty(preview.GetOtherWarnings());
    }

    [Fact]
    public void Warnings_ReportRgbOrderLicenceMasterPropsAndGroups()
    {
        var pixels = TestSetup.Matrix("pixels", 2, 5);
        pixels.RgbOrder = "RGX";
        var orphan = TestSetup.Matrix("orphan", 2, 5);
        orphan.MasterPropId = "missing";
        var empty = new PropGroup(null) { Name = "empty" };
        var preview = TestSetup.Preview(pixels, orphan, empty);

        var propWarnings = preview.GetPropWarnings(true, new RefusingActivation()).Single();
        Assert.Equal(new[]
        {
            "\"pixels\" has an invalid RGB order. Go to the Prop Definition screen and re-save the prop.",
            "\"pixels\" is assigned to a type of network which is not supported by your license level (LOR)."
        }, propWarnings.Warnings);
        Assert.Equal("LOR Regular Unit 01 Circuit 1", propWarnings.FirstChannel);
        Assert.Equal(new[] { "orphan has an invalid master prop", "Group 'empty' has no members" }, preview.GetOtherWarnings());
    }

    [Fact]
    public void StringSummary_GivesOneEntryAStringSortableByColumn()
    {
        var lor = TestSetup.Matrix("lor", 2, 5);
        var dmx = TestSetup.Matrix("dmx", 1, 200, LORDeviceType.DMX);
        dmx.Tag = "Tagged";
        var preview = TestSetup.Preview(lor, dmx);

        var entries = preview.GetStringSummary(LORDeviceType.None).ToList();
        Assert.Equal(new[] { "lor", "lor", "dmx" }, entries.Select(e => e.PropName));
        Assert.Equal(("  2", " Regular", "Unit 01 Ch  16 - 30"), (entries[1].ItemNumber, entries[1].Network, entries[1].ChannelRange));
        Assert.Equal(("Universe", "Univ   1 Ch   1 - Univ   2 Ch 88", "Tagged"), (entries[2].Network, entries[2].ChannelRange, entries[2].Tag));
        Assert.Single(preview.GetStringSummary(LORDeviceType.DMX));

        var column = StringSummaryEntry.IndexOf(nameof(StringSummaryEntry.ChannelRange));
        Assert.Equal(StringSummaryEntry.ChannelRangeColumn, column);
        entries.Sort((x, y) => x.CompareTo(y, column));
        Assert.Equal(new[] { "lor", "lor", "dmx" }, entries.Select(e => e.PropName));
        entries.Sort((x, y) => x.CompareTo(y, StringSummaryEntry.PropNameColumn));
        Assert.Equal(new[] { "  1", "  2" }, entries.Skip(1).Select(e => e.ItemNumber));
    }

    [Fact]
    public void PreviewStats_CountsByTypeAndLorChannelsByNetwork()
    {
        var pixels = TestSetup.Matrix("pixels", 2, 5);
        var hidden = PropClass.CreatePropHidden("hidden", LORDeviceType.DMX, 1, 0, 10);
        var group = TestSetup.Group("g", PropGroupArrangement.None, pixels);
        var stats = new PreviewStats(TestSetup.Preview(pixels, hidden, group)).UserString();

        Assert.Contains("Number of Master Props: 2", stats);
        Assert.Contains("Number of Hidden Props: 1", stats);
        Assert.Contains("Number of Groups: 1", stats);
        Assert.Contains("Number of RGB Pixel Bulbs: 10", stats);
        Assert.Contains("Number of RGB Pixel Channels: 30", stats);
        Assert.Contains("Number of channels in LOR Regular: 30", stats);
        Assert.DoesNotContain("Dumb RGB", stats);
    }

    [Fact]
    public void ChannelQueries_AnswerFromThePropsChannels()
    {
        var first = TestSetup.Matrix("first", 2, 5);
        var second = TestSetup.Matrix("second", 2, 5);
        second.Tag = "Roof";
        var dmx = TestSetup.Matrix("dmx", 1, 5, LORDeviceType.DMX);
        var hidden = PropClass.CreatePropHidden("hidden", LORDeviceType.DMX, 1, 0, 1);
        hidden.TraditionalColors = "White";
        var preview = TestSetup.Preview(first, second, dmx, hidden);

        Assert.Equal(1, preview.SetLorUnitId(second.Id, 3, 0x12));
        preview.GetMaxLorNetwork(out var maxNetwork, out var maxUnit);
        Assert.Equal((3, 0x12), (maxNetwork, maxUnit));
        Assert.Equal(30, preview.GetLorChannelCount(3, 0x12));
        Assert.Equal(new[] { second }, preview.GetPropsWithTag("roof"));
        Assert.Equal(75, preview.GetPreviewChannels().Count);
        Assert.Equal(new[] { dmx, hidden }, preview.GetPreviewChannels()["D1.01.1"]);
        Assert.Equal(60, preview.GetPhysicalChannels().Count());
        Assert.Equal("LOR Aux C Unit#12 Circuit#1", PreviewClass.ChannelString2UserString(TextUtils.Channel2String(second.FirstChannel)));

        preview.RenumberChannels(new[] { second, first }, ChannelStruct.FromChannelString("L0.05.100"), 512, false);
        Assert.Equal("L0.05.100", TextUtils.Channel2String(second.FirstChannel));
        Assert.Equal("L0.05.130", TextUtils.Channel2String(first.FirstChannel));
    }

    [Fact]
    public void CopyToAdvancedShape_KeepsTheNodesAndChannels()
    {
        var source = TestSetup.Matrix("m", 3, 4);
        var preview = TestSetup.Preview(source);

        var copy = preview.CopyPropToAdvancedShape(source);
        Assert.Equal(("m-Advanced", "Advanced"), (copy.Name, copy.ShapeName));
        Assert.Equal(source.NodeCount, copy.NodeCount);
        Assert.Equal(source.GetAllChannels(TextUtils.Channel2String).Order(), copy.GetAllChannels(TextUtils.Channel2String).Order());
        Assert.Equal((source.BufferWi, source.BufferHt), (copy.BufferWi, copy.BufferHt));
    }

    [Fact]
    public void MaxEmptyRect_FindsTheLargestEmptyRectangle()
    {
        var prop = TestSetup.Matrix("left half", 4, 10);
        prop.ScaleBy(0, 0, 1, 2);
        prop.MoveBy(-0.5f, 0);
        var preview = TestSetup.Preview(prop);

        var rect = preview.MaxEmptyRect(50);
        Assert.Equal(2f, rect.Top - rect.Bottom, 3);
        Assert.True(rect.Left >= prop.BoundaryRight && rect.Left < prop.BoundaryRight + 0.1f);
        Assert.Equal(1f, rect.Right, 3);
    }

    [Fact]
    public void ImportModelFile_TurnsEachModelIntoAProp()
    {
        TestSetup.Init();
        var custom = Xmodels.Import(XDocument.Parse(
            "<custommodel name='Face' parm1='3' CustomModel='1,,2;,3,;4,,5' StringType='GRB Nodes'>" +
            "<subModel name='Eyes' type='ranges' line0='1-2' line1='4,5'/></custommodel>"), 10);
        Assert.Equal(("Face", "Custom", 5, 3, 3), (custom.Name, custom.ShapeName, custom.NodeCount, custom.BufferWi, custom.BufferHt));
        Assert.Equal("GRB order", custom.RgbOrder);
        Assert.Equal(new[] { "Eyes 1", "Eyes 2" }, custom.MotionRowDefaults.Select(m => m.Name));
        Assert.Equal(2, custom.MotionRowDefaults[0].Subregion.CustomCoordinates.Count);

        var star = Xmodels.Import(XDocument.Parse("<starmodel name='s' parm3='5' starSizes='20,10' StringType='RGB Nodes'/>"), 10);
        var circles = Xmodels.Import(XDocument.Parse("<circlemodel name='c' parm3='2' circleSizes='16,8' StringType='RGB Nodes'/>"), 10);
        var sphere = Xmodels.Import(XDocument.Parse("<spheremodel name='o' parm1='4' parm2='10' parm3='1' StringType='RGB Nodes'/>"), 10);
        var line = Xmodels.Import(XDocument.Parse("<polylinemodel name='l' parm2='9' NumPoints='3' PointData='0,0,0,1,0,0,1,1,0' StringType='RGB Nodes'/>"), 10);
        Assert.Equal(("Stars Nested", 30), (star.ShapeName, star.NodeCount));
        Assert.Equal(("Circles Nested", 24), (circles.ShapeName, circles.NodeCount));
        Assert.Equal(("Sphere", 40), (sphere.ShapeName, sphere.NodeCount));
        Assert.Equal(("Lines-Connected", 9), (line.ShapeName, line.NodeCount));
        Assert.Equal(-0.5f, line.BoundaryLeft, 3);
        Assert.Equal(0.5f, line.BoundaryTop, 3);

        Assert.Throws<NotSupportedException>(() => Xmodels.Import(XDocument.Parse("<treemodel name='t'/>"), 10));
        Assert.Throws<InvalidDataException>(() => Xmodels.Import(XDocument.Parse("<custommodel name='x' parm1='0' CustomModel='1'/>"), 10));
    }

    [Fact]
    public void MotionRowsAndSubregions_SurviveSaveAndLoad()
    {
        var prop = TestSetup.Matrix("m", 2, 5);
        var rectangle = new MotionRowDefault(null) { Name = "Rectangle" };
        rectangle.Subregion.SetRectangle(SKRect.Create(10, 20, 30, 40));
        var custom = new MotionRowDefault(null) { Name = "Custom" };
        custom.Subregion.SetCustom(new List<SKPoint> { new(0.1f, 0.2f), new(0.5f, 0.25f) });
        prop.MotionRowDefaults.AddRange(new[] { rectangle, custom, new MotionRowDefault(null) { Name = "All" } });

        var copy = (PropClass)prop.Clone(false);
        Assert.Equal(new[] { "Rectangle", "Custom", "All" }, copy.MotionRowDefaults.Select(m => m.Name));
        Assert.Equal(prop.MotionRowDefaults.Select(m => m.Id), copy.MotionRowDefaults.Select(m => m.Id));
        Assert.All(prop.MotionRowDefaults.Zip(copy.MotionRowDefaults), pair => Assert.True(pair.First.Subregion.CloselyMatches(pair.Second.Subregion)));
        Assert.Equal(custom.Subregion.CustomCoordinates, copy.MotionRowDefaults[1].Subregion.CustomCoordinates);
        Assert.Equal(SubregionType.none, copy.MotionRowDefaults[2].Subregion.Type);

        var rows = new List<MotionRowDefault>();
        PreviewClass.CloneMotionRows(prop.MotionRowDefaults, rows);
        Assert.Equal(prop.MotionRowDefaults.Select(m => m.Name), rows.Select(m => m.Name));
        Assert.DoesNotContain(rows, r => prop.MotionRowDefaults.Any(m => m.Id == r.Id));
        Assert.True(rows[0].Subregion.CloselyMatches(rectangle.Subregion));
    }

    [Fact]
    public void DimmingCurves_UseACurveFileByName()
    {
        TestSetup.Init();
        var folder = Path.Combine(TestSetup.DataDirectory, "curves");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Half.txt"), string.Join(",", Enumerable.Range(0, 256).Select(i => i / 2)));
        PreviewCollections.DimmingCurves.Load(folder);

        var prop = TestSetup.Matrix("m", 1, 1);
        Assert.Equal(DimmingCurveCollection.DefaultCurveName, prop.DimmingCurveName);
        Assert.Equal(200, prop.ApplyDimmingCurve(200));
        prop.DimmingCurveName = "Half";
        Assert.Equal("Half", prop.DimmingCurveName);
        Assert.Equal(100, prop.ApplyDimmingCurve(200));
        Assert.Equal(100, prop.ApplyDimmingCurve(ChannelEffectEnum.DMXIntensity, 200));
        Assert.Equal(50, prop.ApplyDimmingCurve(ChannelEffectEnum.Intensity, 200));
        prop.DimmingCurveName = "No such curve";
        Assert.Equal(DimmingCurveCollection.DefaultCurveName, prop.DimmingCurveName);
    }

    [Fact]
    public void LegacyMappings_ValidMappingsSurviveSaveAndLoad()
    {
        var prop = TestSetup.Matrix("m", 2, 5);
        var preview = TestSetup.Preview(prop);
        var mapped = new LegacyMappingEntry(null, "Old name", LegacyMappingSource.RGB_channel, new ChannelSettings(LORDeviceType.LOR, 1, 0x0B, 7));
        mapped.MapToProp(prop, LegacyMappingCreator.system);
        preview.LegacyMapping.Add(mapped);
        preview.LegacyMapping.Add(new LegacyMappingEntry(null, "Unmapped", LegacyMappingSource.channel, new ChannelSettings(LORDeviceType.DMX, 1, 1, 1)));

        var file = TempFile("legacy.xml");
        preview.ExportFile(file, new LORResult());
        var loaded = PreviewCollections.OpenPreviewImportFile(file)!.LegacyMapping.Single();

        Assert.Equal(("Old name", LegacyMappingSource.RGB_channel, LegacyMappingCreator.system), (loaded.LegacyName, loaded.Source, loaded.Creator));
        Assert.Equal(mapped.FirstChannel, loaded.FirstChannel);
        Assert.Equal(prop.Id, loaded.PreviewProp!.Id);
    }

    [Fact]
    public void ReadyMadeProps_AreLaidOutWithTheirChannels()
    {
        TestSetup.Init();
        var square = PropClass.CreateSquareMatrix("square", 5);
        Assert.Equal((25, 5, 5), (square.NodeCount, square.BufferWi, square.BufferHt));

        var bulb = PropClass.CreatePropBulb("bulb", LORDeviceType.NormalLOR, 0, 2, 5, 1, "Red");
        var hidden = PropClass.CreatePropHidden("hidden", LORDeviceType.DMX, 4, 0, 9);
        var line = PropClass.CreatePropLinesConnected("line", LORDeviceType.NormalLOR, 1, 3, 10, 3, "Red,Green,Blue");
        bulb.TraditionalColors = "Red";
        hidden.TraditionalColors = "White";
        line.TraditionalColors = "Red,Green,Blue";
        foreach (var prop in new[] { bulb, hidden, line })
            prop.Init();

        Assert.Equal(new[] { "L0.02.5" }, bulb.GetAllChannels(TextUtils.Channel2String));
        Assert.Equal(1, bulb.TotalBulbs);
        Assert.Equal(new[] { "D4.01.9" }, hidden.GetAllChannels(TextUtils.Channel2String));
        Assert.Equal(0, hidden.TotalBulbs);
        Assert.Equal(new[] { "L1.03.10", "L1.03.11", "L1.03.12" }, line.GetAllChannels(TextUtils.Channel2String));
        Assert.True(line.TotalBulbs > 0);
    }

    private static async Task<PreviewClass> LoadSample()
    {
        TestSetup.Init();
        Directory.CreateDirectory(Path.GetDirectoryName(TestSetup.PreviewsFile)!);
        File.Copy(SamplePreviewsFile, TestSetup.PreviewsFile, true);
        File.SetLastWriteTimeUtc(TestSetup.PreviewsFile, DateTime.UtcNow);
        await PreviewCollections.Previews.ReloadIfChangedAsync(null, CancellationToken.None);
        return PreviewCollections.Previews.Single();
    }

    private static string SampleBackgroundBase64() =>
        XDocument.Load(SamplePreviewsFile).Descendants("BackgroundImage").Single().Value;

    internal static ImageInfo LoadImage(string base64)
    {
        using var reader = XmlReader.Create(new StringReader("<image>" + base64 + "</image>"));
        reader.MoveToContent();
        return ImageInfo.LoadXML(reader, CancellationToken.None);
    }
}
