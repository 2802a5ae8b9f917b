/*
 * Checks how shapes place their nodes on screen and in the buffer. Connected lines spread nodes
 * evenly along the whole path, and a custom grid turns each cell into a string and node. Props
 * that were moved, rotated or scaled must give the same screen points and buffer size after
 * Clone(true). Each test starts the shared library through TestSetup before it builds a PropClass.
 */
using SkiaSharp;
using Xunit;
using ZenriVel.DotNetShared;

namespace ZenriVel.Preview.Tests;

/// <summary>
/// The point and grid shapes: node spacing, grid cells, and what survives a save and load.
/// </summary>
public class ShapeTests
{
    /// <summary>
    /// Flattens every node's screen coordinates, in node order, into SkiaSharp points so that two
    /// props can be compared point by point.
    /// </summary>
    private static SKPoint[] ScreenPoints(PropClass prop) =>
        prop.NodeList.SelectMany(n => n.ScreenCoords).Select(p => new SKPoint(p.ScreenX, p.ScreenY)).ToArray();

    /// <summary>
    /// Parm 0 gets the segment count, one less than the point count, and parm 1 gets the node
    /// count. The points are added before Init so that Init lays the nodes along them.
    /// </summary>
    private static PropClass LinesConnected(int nodes, params SKPoint[] points)
    {
        TestSetup.Init();
        var prop = new PropClass(null) { Name = "line", StringType = PropStringType.RGB, ShapeName = "Lines-Connected", DeviceType = LORDeviceType.LOR };
        prop.StartLocation = "Left";
        prop.SetParm(0, points.Length - 1);
        prop.SetParm(1, nodes);
        foreach (var point in points)
            prop.AddFreeformPoint(point.X, point.Y);
        prop.Init();
        return prop;
    }

    [Fact]
    public void LinesConnected_SpacesNodesEvenlyAlongAllSegments()
    {
        var prop = LinesConnected(5, new SKPoint(0, 0), new SKPoint(1, 0), new SKPoint(1, 1));

        // The path runs (0,0) to (1,0) to (1,1), so it is 2 long. Five nodes at both ends and in
        // between sit 0.5 apart, and the corner falls exactly on the third node.
        var expected = new[] { new SKPoint(0, 0), new SKPoint(0.5f, 0), new SKPoint(1, 0), new SKPoint(1, 0.5f), new SKPoint(1, 1) };
        Assert.All(ScreenPoints(prop).Zip(expected), pair => Assert.True(SKPoint.Distance(pair.First, pair.Second) < 0.001f, pair.ToString()));
        // A connected line gives each node its own buffer column in a single row.
        Assert.Equal((5, 1), (prop.BufferWi, prop.BufferHt));
        Assert.Equal(Enumerable.Range(0, 5), prop.NodeList.Select(n => n.BufferX));
    }

    [Fact]
    public void CustomGrid_ReadsTheStringAndNodeOfEachCell()
    {
        TestSetup.Init();
        var prop = new PropClass(null) { Name = "custom", StringType = PropStringType.RGB, ShapeName = "Custom", DeviceType = LORDeviceType.LOR };
        ((IShapeCustom)prop.ShapeObject).CustomGrid.SetGrid("2,0,1;0,1001,0");
        prop.Init();
        // The channel grid and Update must run before NodeList carries the channels read below.
        prop.UpdateChannelGrid(true);
        prop.Update();

        Assert.Equal(new[] { 2, 1 }, prop.ShapeObject.NodesPerString);
        Assert.Equal((3, 2), (prop.BufferWi, prop.BufferHt));
        // The cell in the first grid row and third column comes out at BufferX 2, BufferY 1, so
        // the grid's top row is the buffer's highest row.
        Assert.Equal(new[] { (0, 2, 1), (0, 0, 1), (1, 1, 0) }, prop.NodeList.Select(n => (n.StringNum, n.BufferX, n.BufferY)));
        Assert.Equal(new[] { "L0.01.1", "L0.01.4", "L0.01.7" }, prop.NodeList.Select(n => TextUtils.Channel2String(n.Channels[0])));
    }

    [Fact]
    public void PointsAndGrids_SurviveSaveAndLoad()
    {
        var line = LinesConnected(7, new SKPoint(-0.5f, -0.5f), new SKPoint(0, 0.5f), new SKPoint(0.5f, -0.5f));
        // The move, rotate and scale are applied before cloning so that the copy has to carry all
        // three transforms, not just the base layout.
        line.MoveBy(0.1f, 0.2f);
        line.RotateBy(0, 0, 0.3);
        line.ScaleBy(0, 0, 0.5, 2);

        var custom = new PropClass(null) { Name = "custom", StringType = PropStringType.RGB, ShapeName = "Custom", DeviceType = LORDeviceType.LOR };
        ((IShapeCustom)custom.ShapeObject).CustomGrid.SetGrid("1,0,2;0,3,0;4,0,5");
        custom.Init();
        custom.MoveBy(0.3f, 0);

        var quad = TestSetup.Prop("quad", "Matrix-Horizontal-Quad", PropStringType.RGB, LORDeviceType.LOR, 3, 6);
        quad.ScaleBy(0, 0, 0.5, 0.5);
        // Scaling by 0.5 about the origin should halve every point of an otherwise equal
        // rectangle, which ties the quad's layout to the rectangle's.
        Assert.Equal(ScreenPoints(TestSetup.Prop("rectangle", "Matrix-Horizontal-Rectangle", PropStringType.RGB, LORDeviceType.LOR, 3, 6))
            .Select(p => new SKPoint(p.X / 2, p.Y / 2)), ScreenPoints(quad));

        foreach (var prop in new[] { line, custom, quad })
        {
            // Each copy is compared with its source on screen points and buffer size.
            var copy = (PropClass)prop.Clone(true);
            Assert.Equal(ScreenPoints(prop), ScreenPoints(copy));
            Assert.Equal((prop.BufferWi, prop.BufferHt), (copy.BufferWi, copy.BufferHt));
        }
    }
}
