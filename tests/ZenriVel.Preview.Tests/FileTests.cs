using System.Xml;
using Xunit;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.LightBulbs;

namespace ZenriVel.Preview.Tests;

/// <summary>
/// Reading props and preview files: old values, bad input, the offline cache of the tags.
/// </summary>
public class FileTests
{
    private static PropClass ReadProp(string attributes, string children = "<shape ShapeName='Bulbs'/>")
    {
        TestSetup.Init();
        using var reader = XmlReader.Create(new StringReader($"<PropClass id='p' Name='old' {attributes}>{children}</PropClass>"));
        var preview = new PreviewClass(null);
        preview.Props.ReadXmlObject(reader);
        return preview.Props.Single();
    }

    [Fact]
    public void ReadXmlAttributes_UpgradesOldValuesAndRejectsUnknownOnes()
    {
        var strobe = ReadProp("TraditionalType='Strobe_string_1_ch' BulbShape='Strobe_or_Flood'");
        Assert.Equal((PropBulbShapes.Strobe_LOR, PropTraditionalType.Multicolor_string_1_ch), (strobe.BulbShape, strobe.TraditionalType));
        Assert.Equal(PropBulbShapes.FloodLight_LOR, ReadProp("BulbShape='Strobe_or_Flood'").BulbShape);

        var matrix = ReadProp("Shape='Matrix-Horizontal' Parm1='4' Parm2='x' Parm3='7'", string.Empty);
        Assert.Equal(("Matrix-Horizontal-Rectangle", 4), (matrix.ShapeName, matrix.GetParm(0)));
        Assert.NotEqual(7, matrix.GetParm(2));

        Assert.Equal("String type 'OpenRGB' is not supported. Prop: old",
            Assert.Throws<Exception>(() => ReadProp("StringType='OpenRGB'")).Message);
        Assert.Equal("No shape assigned to prop: old", Assert.Throws<NullReferenceException>(() => ReadProp(string.Empty, string.Empty)).Message);
        Assert.Throws<Exception>(() => ReadProp(string.Empty, "<shape ShapeName='Teapot'/>"));
    }

    [Fact]
    public async Task Load_ABadEmbeddedImageIsAWarningAndABadFileKeepsThePreviews()
    {
        TestSetup.Init();
        var sample = File.ReadAllText(Path.Combine(TestSetup.RepoRoot, "examples", "data", "Previews", PreviewCollections.PreviewFileName));
        var image = System.Xml.Linq.XDocument.Parse(sample).Descendants("BackgroundImage").Single().Value;
        Directory.CreateDirectory(Path.GetDirectoryName(TestSetup.PreviewsFile)!);
        File.WriteAllText(TestSetup.PreviewsFile, sample.Replace(image, Convert.ToBase64String("not an image"u8.ToArray())));
        File.SetLastWriteTimeUtc(TestSetup.PreviewsFile, DateTime.UtcNow.AddMinutes(-5));

        var result = new LORResult();
        await PreviewCollections.Previews.ReloadIfChangedAsync(result, CancellationToken.None);
        var preview = PreviewCollections.Previews.Single();
        Assert.Null(preview.BackgroundImage);
        Assert.Equal(4, preview.Props.Count);
        Assert.Equal(new[] { "Front Yard: Unable to read the embedded background image" }, result.Warnings);

        File.WriteAllText(TestSetup.PreviewsFile, "<PreviewClassCollection><PreviewClass Name='cut off'>");
        result = new LORResult();
        await PreviewCollections.Previews.ReloadIfChangedAsync(result, CancellationToken.None);
        Assert.Same(preview, PreviewCollections.Previews.Single());
        Assert.StartsWith("Unable to load " + TestSetup.PreviewsFile, result.Warnings.Single());
    }

    [Fact]
    public async Task PreviewTags_RefreshAnExpiredCacheAndKeepItWhenTheServerFails()
    {
        TestSetup.Init();
        var tags = PreviewCollections.PreviewTags;
        LORPath.OfflineDirectory = Path.Combine(TestSetup.DataDirectory, "offline-" + Guid.NewGuid());
        var (server, url) = TestSetup.StartWebServer();
        LORPath.LORServer = url;
        var cacheFile = LORPath.GetOfflinePath(OnlineUrl(url))!;
        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)!);
        void WriteCache(IEnumerable<string> lines, int hoursOld)
        {
            File.WriteAllLines(cacheFile, lines);
            File.SetLastWriteTimeUtc(cacheFile, DateTime.UtcNow.AddHours(-hoursOld));
        }

        try
        {
            WriteCache(new[] { "Stale" }, 73);
            await tags.DownloadDataAsync(CancellationToken.None);
            Assert.Equal(6, tags.Tags.Count);
        }
        finally
        {
            server.Kill();
            server.WaitForExit();
        }

        WriteCache(new[] { "Stale" }, 73);
        await tags.DownloadDataAsync(CancellationToken.None);
        Assert.Equal(new[] { "Stale" }, tags.Tags);

        WriteCache(Enumerable.Range(0, 10001).Select(i => "  tag " + i + "  "), 1);
        await tags.DownloadDataAsync(CancellationToken.None);
        Assert.Equal(9999, tags.Tags.Count);
        Assert.Equal("tag 0", tags.Tags[0]);

        File.Delete(cacheFile);
        await tags.DownloadDataAsync(CancellationToken.None);
        Assert.Empty(tags.Tags);
    }

    private static string OnlineUrl(string server) => ZenriVel.DotNetShared.Online.OnlineClient.UrlCombine(server, "previews/previewtags.txt");
}
