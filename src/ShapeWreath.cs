/*
 * Lays out a wreath prop as concentric rings of lights split into sections around a circle, both
 * as a small preview diagram and as node screen positions. PaintShapeDiagram uses the four
 * parameters and the start location to draw up to 18 rings of up to 16 arcs, with a "1" label near
 * the start. InitShape builds nodes from the same parameters: for RGB pixels, one node per light,
 * zig-zagging across the rings at each angle; otherwise, one node per section holding all of that
 * section's points. Both read direction from the start location's CW/CCW ending.
 */
using System;
using System.Reflection;
using SkiaSharp;
using static JalroNia.Shared.Literals;

namespace ZenriVel.Preview;

public class ShapeWreath : ShapeWithOffset
{
    /// <summary>
    /// Every combination of top/bottom/left/right, outside/inside and CW/CCW.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private readonly string[] startLocations =
    [
        StartLocationTopOutsideCw, StartLocationTopOutsideCcw, StartLocationTopInsideCw, StartLocationTopInsideCcw,
        StartLocationBottomOutsideCw, StartLocationBottomOutsideCcw, StartLocationBottomInsideCw,
        StartLocationBottomInsideCcw, StartLocationLeftOutsideCw, StartLocationLeftOutsideCcw, StartLocationLeftInsideCw,
        StartLocationLeftInsideCcw, StartLocationRightOutsideCw, StartLocationRightOutsideCcw, StartLocationRightInsideCw,
        StartLocationRightInsideCcw
    ];

    /// <summary>
    /// By index: 0 sections, 1 lights per section, 2 rings (lights across the width), 3 ring
    /// spacing.
    /// </summary>
    protected override ShapeParameter[] ParmInfo { get; } =
    [
        new(1, 50, 1, _ => "# of Sections"),
        new(1, 1000, 50, shape => shape.NumberLabel + shape.NodeLabel + " per Section"),
        new(1, 30, 1, _ => "Width (# of lights)"),
        new(1, 5, 1, _ => "Ring spacing")
    ];

    public ShapeWreath(PropClass prop) : base(prop)
    {
    }

    public override string[] StartLocations =>
        Prop.StringType == PropStringType.RGB || ParmInfo[0].Value > 1
            ? startLocations
            : StartLocationsNA;

    internal override void UpdateNodesPerString()
    {
        // One string per section, each sized to the lights-per-section value.
        UpdateNodesPerString(ParmInfo[0].Value, ParmInfo[1].Value);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        // Find largest circle that will fit - that the radius.
        const int pad = 2;

        // Outer ring diameter: the smaller window side less 2 px of padding on each side.
        float width = Math.Min(wi, ht) - pad * 2;

        if (width < 10) return; // Ignore if window is currently too small.

        // The diagram draws at most 18 rings and 16 arcs per ring, whatever the parameters hold.
        var rows = Math.Min(18, ParmInfo[2].Value);

        var columns = Math.Min(16, ParmInfo[0].Value);

        var step = ParmInfo[3].Value;


        // Example: 4 sections give 90° steps, each arc sweeps 81° leaving 9° gaps; a single
        // section draws one unbroken circle.
        var stepDegrees = 360F / columns;

        //Adjust segment size down a little to create small gap between segments;
        var sweep = columns == 1 ? stepDegrees : stepDegrees * 0.9F;

        //set width / orientation of first arc
        var startDegree = 270F;

        var startLocation = Prop.StartLocation;

        // Skia angles run clockwise from 3 o'clock, so 270 is the top, 90 the bottom and 180 the
        // left.
        if (startLocation.StartsWith(StartLocationRight))
            startDegree = 0;
        if (startLocation.StartsWith(StartLocationBottom))
            startDegree = 90;
        if (startLocation.StartsWith(StartLocationLeft))
            startDegree = 180;

        //Center arcs for start in degrees.
        startDegree += (stepDegrees - sweep) / 2;

        //calc arrow position;
        var arrowDegree = startLocation.EndsWith(StartLocationCcw) ? startDegree - 20 : startDegree + 10;

        // Converts to radians; the label sits 10° past the first arc's start for CW and 20° before
        // it for CCW.
        arrowDegree = arrowDegree / 360F * 2F * (float)Math.PI;

        var arrowRadius = width / 2F * 0.85F;
        // The label lies on a circle at 85% of the outer radius around the window centre, nudged
        // by the padding.
        var xArrow = wi / 2F - pad * 2 + arrowRadius * (float)Math.Cos(arrowDegree);
        var yArrow = ht / 2F + pad * 2 + arrowRadius * (float)Math.Sin(arrowDegree);

        using var font = new SKFont(DiagramTypefaceStandard);
        using var textPaint = CreateDiagramTextPaint(font);
        using var linePaint = CreateDiagramLinePaint();
        g.DrawText("1", xArrow, yArrow, textPaint);

        var heightPad = (ht - width) / 2;

        // A lone ring gets a thicker 3 px stroke.
        linePaint.StrokeWidth = rows < 2 ? 3 : 1;
        for (var r = 0; r < rows; r++)
        {
            // Recomputed from the shrinking width so each ring stays centred horizontally;
            // heightPad is advanced by hand below to match.
            var widthPad = (wi - width) / 2;

            for (var seg = 0; seg < columns; seg++)
            {
                // startDegree keeps growing across rings; each ring adds a full 360°, so every
                // ring's arcs line up with the first ring's.
                var oval = SKRect.Create(widthPad, heightPad, width, width);
                g.DrawArc(oval, startDegree, sweep, false, linePaint);
                startDegree += stepDegrees;
            }

            // Each ring is 6 × spacing px narrower; e.g. width 100 and spacing 1 give rings of
            // 100, 94, 88.
            width -= 6 * step; // make next one smaller in both horizontal and vertical
            heightPad += 3 * step;

            if (width < 1F) break;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        var ringCount = ParmInfo[2].Value;
        // Angular positions per section: lights per section divided by rings, rounded down; 60 or
        // 61 lights on 3 rings both give 20.
        var segs = ParmInfo[1].Value / ringCount;
        // Angular positions around the whole wreath; e.g. 2 sections of 20 give 40.
        var stringsPerSide = ParmInfo[0].Value * segs;
        var step = Math.Max(1, ParmInfo[3].Value);

        if (ParmInfo[0].Value < 1 || ringCount < 1)
            return;

        var segmentCount = ringCount * segs;
        var channelsPerNode = Prop.ChannelsPerNode;
        var startAngle = GetStartAngleVertical(Prop.StartLocation);

        // for RGB, create each node (segments) as one node
        // For non-RGB, create all nodes on a string as a group (to simulate a flex node), and arrange them as a "wreath"
        var clockwise = Prop.StartLocation.EndsWith("-CW");
        // A start location without "-CW" is laid out counterclockwise; one without "-Outside-"
        // starts on the inner ring.
        var startsOutside = Prop.StartLocation.Contains("-Outside-");

        if (Prop.IsRgbPixels)
        {
            // One buffer column per angular position and one row per ring.
            SetBufferSize(stringsPerSide, ringCount);
            for (var stringsDone = 0; stringsDone < stringsPerSide; stringsDone++)
            {
                var sblock = stringsDone / segs;
                var noSeg = stringsDone % segs;

                for (var rows = 0; rows < ringCount; rows++)
                {
                    // Alternate positions run in opposite radial directions so the string snakes
                    // across the rings; with 3 rings starting outside, main runs 2,1,0 at even
                    // positions and 0,1,2 at odd ones.
                    var main = startsOutside == (noSeg % 2 == 0) ? ringCount - rows - 1 : rows;
                    // main ringCount-1 is the outer ring at 0.5; each ring inward loses 0.02 ×
                    // spacing, so 3 rings at spacing 1 sit at 0.5, 0.48, 0.46.
                    var radius =
                        0.5 - 0.02 * step * (ringCount - main - 1); // number of rings of lights deep to start

                    //start from 0 degrees (straight up) and move in the correct direction.
                    var rads = startAngle + Radians360 * (clockwise ? stringsDone : stringsPerSide - stringsDone) /
                        stringsPerSide;

                    var node = new PropNodeClass(sblock, channelsPerNode,
                        clockwise ? stringsDone : stringsPerSide - stringsDone - 1, main);
                    // Channel order follows the walk along the string: position within section
                    // times rings, plus the step within that position.
                    node.SetNodeChannels(noSeg * ringCount + rows, Prop.ChannelInfo);

                    nodes.AddNode(node);

                    var ptY = (float)(radius * Math.Sin(rads));
                    var ptX = (float)(radius * Math.Cos(rads));
                    node.AppendScreenCoord(ptY, ptX, 1); //Cos & Sin flipped so we get 0,0 at top center
                }
            }

            return;
        }

        //Non-RGB

        SetBufferSize(ParmInfo[0].Value, 1);

        // Not reset per section, so each non-RGB section continues around the wreath where the
        // previous one stopped.
        var seg2 = 0;
        for (var strs = 0; strs < ParmInfo[0].Value; strs++)
        {
            // pos bounces between 0 (outer ring, radius 0.5) and ringCount-1.
            var pos = 0;
            var move = 1;
            var stringNum = clockwise ? strs : ParmInfo[0].Value - strs - 1;

            var node = new PropNodeClass(strs, channelsPerNode, stringNum, 0);
            node.SetNodeChannels(0, Prop.ChannelInfo);
            nodes.AddNode(node);

            for (var nodeDone = 0; nodeDone < segmentCount; nodeDone++)
            {
                double value = clockwise ? seg2 : stringsPerSide - seg2 - 1;
                var rads = startAngle + Radians360 * value / stringsPerSide;
                var radius = 0.5 - 0.02 * step * pos;

                var ptY = (float)(radius * Math.Sin(rads));
                var ptX = (float)(radius * Math.Cos(rads));
                node.AppendScreenCoord(ptY, ptX, 1); //Cos & Sin flipped so we get 0,0 at top center

                pos += move;

                // On leaving the range the walk steps back, reverses and moves to the next angle,
                // so the end ring repeats: with 3 rings, 0,1,2 then 2,1,0 then 0,1,2.
                if (pos < 0 || pos >= ringCount)
                {
                    move = -move;
                    pos += move;
                    seg2++;
                }
            }
        }
    }
}
