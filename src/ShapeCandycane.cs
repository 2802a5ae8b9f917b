/*
 * Shared base for candy cane props; left and right subclasses pass a direction of 1 or -1 into
 * DrawCandyCane and InitCandyCane. The three parameters are the string count, the nodes per string
 * and the folds per string, so each string forms folds + 1 nested canes. InitCandyCane places
 * nodes along a straight stem and then around a half-circle hook, and the x coordinate is mirrored
 * by the direction. RGB pixels get one node per position, laid out serpentine by fold. Other
 * string types get one node per string that holds every position. DrawCandyCane sketches the same
 * arrangement in pixels.
 */
using ZenriVel.DotNetShared;
using System;
using System.Reflection;
namespace ZenriVel.Preview;

// This is base class for Candycane prop types
public abstract class ShapeCandycane : ShapeWithOffset
{
    protected ShapeCandycane(PropClass prop) : base(prop) { }

    public override string[] StartLocations { get; } = {
        "Bottom Left",
        "Bottom Right",
    };

    /// <summary>
    /// Index 0 is the string count, index 1 the nodes per string and index 2 the folds per string;
    /// the other methods read them by these indexes.
    /// </summary>
    [field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected override ShapeParameter[] ParmInfo { get; } = {
        new(1, 100, 1, shape => $"Actual # of {shape.StringLabel}s", 0),
        new(1, 1000, 99, shape => $"{shape.NumberLabel}{shape.NodeLabel} per {shape.StringLabel}", 0),
        new(0, 20, 2, shape => $"# of Folds in each {shape.StringLabel}", 0),
        };

    /// <summary>
    /// Number of nodes per string for the shape.
    /// </summary>
    internal override void UpdateNodesPerString()
    {
        // Strings from parameter 0 and nodes per string from parameter 1.
        UpdateNodesPerString(ParmInfo[0].Value, ParmInfo[1].Value);
    }

    /// <summary>
    /// Paint a diagram to represent this Candycane, using ParmInfo[?].Value
    /// for relevant data.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void DrawCandyCane(SkiaSharp.SKCanvas g, int width, int height, int candycaneDir)
    {
        // Pixel margins; the extra space at the bottom holds the string number labels.
        float top = 5;
        float bottom = height - 15;

        var stringCount = ParmInfo[0].Value;
        var folds = ParmInfo[2].Value;
        var startLoc = Prop.StartLocation;

        // Use pixel size to determine increments
        float availableHeight = Math.Min(width, (bottom - top));
        // Worked example: folds 2, one string and availableHeight 100 give segments 4. xChg is
        // then max(5, ToInt32(6.25)) = 6, and yChg = 3*1*6 + 1*6 = 24.
        var segments = (folds + 2) * stringCount;
        int xChg;
        var xAxis = xChg = Math.Max(5, Convert.ToInt32((availableHeight * 0.25f) / segments));
        int yChg = (folds + 1) * stringCount * xChg + stringCount * xAxis;

        // Chooses the higher of the two on screen: top + yChg, unless that would fall below the
        // three-quarter height mark.
        float centerY = Math.Min(bottom - ((bottom - top) / 4), top + yChg);
        int candySize = yChg * 2;
        // Treats a start name ending in Right or CCW as a right-hand start.
        bool startRight = startLoc.EndsWith("Right") || startLoc.EndsWith("CCW");
        float startOfs, centerMove, centerYChg, stringYChg;
        // In the first case the canes start at mid-width and the hook radius grows by xChg per
        // cane. In the second case the group is centred, or placed 10px in when too wide and
        // mirrored for direction 1, and the radius starts at yChg - xAxis and shrinks by xChg.
        if (startRight ^ (candycaneDir == 1))
        {
            startOfs = width / 2f;
            centerMove = xChg;
            centerYChg = xChg;
            stringYChg = xAxis;
        }
        else
        {
            startOfs = candySize + 10 > width
                ? 10
                : ((width - candySize) / 2f);
            if (candycaneDir == 1)
                startOfs = width - startOfs;
            centerMove = yChg - xAxis;
            centerYChg = -xChg;
            stringYChg = -xAxis;
        }

        // setup values for right orientation
        if (startRight)
        {
            // Negative steps make later canes and strings march leftward.
            xChg = -xChg;
            xAxis = -xAxis;
        }

        // now draw the candy cane(s)
        using var font = new SkiaSharp.SKFont(DiagramTypefaceStandard, 12);
        using var textPaint = CreateDiagramTextPaint(font);
        using var paint = CreateDiagramLinePaint();
        var isTop = startLoc.StartsWith("Top");
        // Label baseline: near the top for Top starts, otherwise under the bottom margin.
        var yText = isTop ? 10 : bottom + 11;

        bool offCanvas = false;
        for (int n = 0; n < stringCount; n++)
        {
            // foldDir alternates which end joins to the next cane, either the hook side or the
            // bottom, starting at the hook for non-Top starts.
            bool foldDir = !isTop;
            g.DrawText($"{n + 1}", startOfs - 3, yText, textPaint);
            for (int f = 0; f <= folds; f++)
            {
                // Each cane is a stem from the bottom up to the hook centre plus the upper half of
                // a circle.
                g.DrawLine(startOfs, bottom, startOfs, centerY, paint);
                float dia = centerMove * 2;
                var arcRect = SkiaSharp.SKRect.Create(
                    candycaneDir == 1 ? startOfs - dia : startOfs,
                    centerY - centerMove, dia, dia);
                g.DrawArc(arcRect, 180, 180, false, paint);
                // Overwritten on every cane, so only the last cane drawn decides whether the
                // off-canvas pointer appears.
                offCanvas = startOfs < 0 || startOfs > width - 1;
                float nextX = startOfs + xChg;
                centerMove += centerYChg;
                if (f < folds)
                {
                    if (foldDir)
                    {
                        // x2 is the far end of the hook arc, from which the connector runs one
                        // step further.
                        float x2 = startOfs - candycaneDir * dia;
                        g.DrawLine(x2, centerY, x2 - xChg, centerY, paint);
                    }
                    else
                    {
                        // horz portion
                        g.DrawLine(startOfs, bottom, nextX, bottom, paint);
                    }
                    foldDir = !foldDir;
                }
                startOfs = nextX;
            }
            // Adds the extra gap between strings and adjusts the radius for the next string.
            startOfs += xAxis;
            centerMove += stringYChg;
        }
        paint.Color = SkiaSharp.SKColors.Red;
        paint.Style = SkiaSharp.SKPaintStyle.Fill;
        // A red triangle beside the label row shows which side the drawing ran off.
        if (offCanvas)
        {
            if (startOfs < 0)
            {
                // pointer to the left
                var points = new SkiaSharp.SKPoint[]
                {
                    new(8, yText),
                    new(8, yText + 12),
                    new(0, yText + 6)
                };
                g.DrawPoints(SkiaSharp.SKPointMode.Polygon, points, paint);
            }
            else if (startOfs > width)
            {
                // pointer to the right
                var points = new SkiaSharp.SKPoint[]
                {
                    new(width - 9, yText),
                    new(width - 9, yText + 12),
                    new(width - 1, yText + 6)
                };
                g.DrawPoints(SkiaSharp.SKPointMode.Polygon, points, paint);
            }
        }
    }

    /// <summary>
    /// Generate a list of coordinates and layout of (usually GRB) nodes based on
    /// the candycaneDir (-1 = Right).
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal void InitCandyCane(int candycaneDir, PropNodeCollection nodes)
    {
        // With no strings, no nodes or buffer are created.
        if (ParmInfo[0].Value < 1)
            return;

        // Despite its name, lightsPerString counts canes across all strings. nodesPerString is
        // nodes per cane, and the integer division drops any remainder: 99 nodes with 2 folds
        // gives 3 canes of 33, and 100 nodes also gives 33. totalFolds is then node positions per
        // string.
        var foldsPerString = ParmInfo[2].Value + 1;
        var lightsPerString = ParmInfo[0].Value * foldsPerString;
        var nodesPerString = ParmInfo[1].Value / foldsPerString;
        var totalFolds = nodesPerString * foldsPerString;
        const double AngleDelta = 1.5353981633974483;    // straight part (0.75) plus hook half circle of radius 0.25
        // Horizontal spacing between successive nested canes.
        double yFold = AngleDelta / nodesPerString;
        var startLoc = Prop.StartLocation;
        // Left or -CW endings count as a clockwise start and decide which end of the buffer the
        // first cane uses.
        bool startLoc_CW = startLoc.EndsWith("Left") || startLoc.EndsWith("-CW");
        bool startLoc_Top = startLoc.StartsWith("Top");

        var channels = Prop.ChannelsPerNode;
        if (Prop.IsRgbPixels)
        {
            // Buffer is one column per cane and one row per node along the cane.
            SetBufferSize(lightsPerString, nodesPerString);

            for (int lgt = 0; lgt < lightsPerString; lgt++)
            {
                var str = lgt / foldsPerString;
                var fold = lgt % foldsPerString;
                int bufX = startLoc_CW ? lgt : lightsPerString - lgt - 1;
                // == binds tighter than ^, so this is startLoc_CW ^ (candycaneDir == -1); it
                // decides whether cane offsets count from the first or the last cane.
                var currX = yFold * (startLoc_CW ^ candycaneDir == -1
                            ? lightsPerString - lgt - 1 : lgt);
                // len is the stem x position and also the hook radius around x = 0; the first
                // unshifted cane gets 0.25.
                var len = 0.25 - currX;
                for (int f = 0; f < nodesPerString; f++)
                {
                    // Serpentine wiring: alternate canes run the other way, and the Top start
                    // flips which canes are reversed.
                    int nodeX = startLoc_Top == ((fold % 2) == 0) ? nodesPerString - f - 1 : f;
                    // Half-slot offset centres each node, e.g. node 0 of 33 sits at 0.5/33 of the
                    // cane length.
                    var pct = (nodeX + 0.5f) / nodesPerString;
                    var nodeInfo = new PropNodeClass(str, channels, bufX, nodeX);
                    // Channel order follows the wire: all of cane 0, then cane 1, and so on.
                    nodeInfo.SetNodeChannels(fold * nodesPerString + f, Prop.ChannelInfo);
                    nodes.AddNode(nodeInfo);

                    // position along the cane in range 0-AngleDelta
                    var winX = pct * AngleDelta;
                    // On the hook, winXPos runs from 0 to the half-turn, since winX goes from 0.75
                    // to AngleDelta.
                    var winXPos = (winX - 0.75) / 0.25;
                    // Calc pixel coords based on whether we are on the straight part or the hook
                    var caneX = winX < 0.75 ? len : Math.Cos(winXPos) * len;
                    // The -0.5 shift places the stem from -0.5 to 0.25, with the hook rising above
                    // that.
                    var caneY = (winX < 0.75 // determine if on straight part or hook
                        ? winX // current node is on straight part
                        : Math.Sin(winXPos) * len + 0.75) - 0.5; // on hook

                    // Multiplying x by the direction mirrors right-hand canes.
                    nodeInfo.AppendScreenCoord(
                      (float)caneX * candycaneDir,
                      (float)caneY,
                      1);
                }
            }
        }
        else
        {
            // non-RGB pixel types
            SetBufferSize(ParmInfo[0].Value, 1);
            // For non-RGB strings, lgt is never reset, so cane offsets keep advancing across
            // strings.
            int dir = 1;
            int lgt = 0;
            for (int n = 0; n < ParmInfo[0].Value; n++)
            {
                var fold = 0;
                dir = 1;
                // One node per string, stored in a single buffer row and reversed for
                // non-clockwise starts.
                int bufx = (startLoc_CW ? n : ParmInfo[0].Value - n - 1);
                PropNodeClass nodeInfo = new PropNodeClass(n, channels, bufx, 0);
                nodeInfo.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(nodeInfo);
                // Each string gets every position of its canes on the one node.
                for (int t = 0; t < totalFolds; t++)
                {
                    float pct = (fold + 0.5f) / nodesPerString;
                    var currX = yFold * (startLoc_CW ^ candycaneDir == -1
                            ? lightsPerString - lgt - 1 : lgt);

                    var len = 0.25 - currX;
                    var winX = pct * AngleDelta;
                    var winXPos = (winX - 0.75) / 0.25;
                    // Calc pixel coords based on whether we are on the straight part or the hook
                    var caneX = winX < 0.75 ? len : Math.Cos(winXPos) * len;
                    var caneY = (winX < 0.75 // determine if on straight part or hook
                        ? winX // current node is on straight part
                        : Math.Sin(winXPos) * len + 0.75) - 0.5; // on hook

                    nodeInfo.AppendScreenCoord(
                        (float)caneX * candycaneDir,
                        (float)caneY,
                        1);

                    // Bounces at each end of the cane and advances lgt; with 3 nodes the positions
                    // run 0,1,2,2,1,0,0,1,2.
                    fold += dir;
                    if (fold < 0 || fold >= nodesPerString)
                    {
                        dir = -dir;
                        fold += dir;
                        lgt++;
                    }
                }
            }
        }
    }
}
