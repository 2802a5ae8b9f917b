/*
 * Builds a prop of concentric circles, one for each circle parameter with a light count above
 * zero, with the innermost size set as a percentage. UpdateNodesPerString fills lightsPerString
 * and NodesPerStringList. InitShape calls it first and CheckForErrors relies on its result.
 * InitShape steps the radius from the outer circle inward, or outward for Inside starts, and calls
 * InitCircle for each circle with its buffer row. The start location string sets the starting
 * angle, the order of the circles and the winding direction.
 */
using ZenriVel.DotNetShared;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace ZenriVel.Preview;

// shape with concentric circles
public class ShapeCircles_Nested : ShapeWithOffset
{
    public ShapeCircles_Nested(PropClass prop) : base(prop) { }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private readonly string[] startLocations =
        {
                 "Top-Outside-CW",
                 "Top-Outside-CCW",
                 "Top-Inside-CW",
                 "Top-Inside-CCW",
                 "Bottom-Outside-CW",
                 "Bottom-Outside-CCW",
                 "Bottom-Inside-CW",
                 "Bottom-Inside-CCW"
            };

    // lights on each circle with lights defined
    private readonly List<int> lightsPerString = new();

    public override string[] StartLocations => startLocations;

    /// <summary>
    /// Parameter 0 is the inner radius percent; parameters 1 to 20 are light counts, and only
    /// circle 1 must have at least one.
    /// </summary>
    private readonly ShapeParameter[] parmInfo = new ShapeParameter[]
        {
            new(1, 100,  1, static _ => $"Inner Radius %", 0),
            new(1, 1000, 50,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 1", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 2", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 3", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 4", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 5", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 6", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 7", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 8", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 9", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 10", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 11", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 12", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 13", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 14", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 15", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 16", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 17", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 18", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 19", 0),
            new(0, 1000, 0,  shape => $"{shape.NumberLabel}{shape.NodeLabel} on Circle 20",0)
        };
    protected override ShapeParameter[] ParmInfo => parmInfo;

    /// <summary>
    /// Angle in degrees: 270 by default for Top, 90 for Bottom; Right and Left are checked but do
    /// not appear in this shape's start list.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected int StartAngle
    {
        get
        {
            var startLoc = Prop.StartLocation;
            var angle = 270;
            if (startLoc.StartsWith("Right"))
                angle = 0;
            if (startLoc.StartsWith("Bottom"))
                angle = 90;
            if (startLoc.StartsWith("Left"))
                angle = 180;
            return angle;
        }
    }

    protected bool InsideOut => Prop.StartLocation.Contains("-Inside-");

    protected bool IsCCW => Prop.StartLocation.EndsWith("CCW");

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override string CheckForErrors()
    {
        // Adds the no-circles message only when the base found nothing, and reads lightsPerString
        // as last filled by UpdateNodesPerString.
        var result = base.CheckForErrors();

        if (string.IsNullOrEmpty(result) && lightsPerString.Count == 0)
            result = "No circles have lights defined.";

        return result;
    }

    /// <summary>
    /// Number of nodes per string for the shape.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void UpdateNodesPerString()
    {
        NodesPerStringList.Clear();
        lightsPerString.Clear();

        // Zero counts are dropped and later circles move up, e.g. counts 50, 0, 30 give two
        // circles [50, 30].
        lightsPerString.AddRange(ParmInfo.Skip(1).Where(p => p.Value > 0).Select(p => p.Value));
        // RGB gives one node per light; any other type gets a single node per circle.
        NodesPerStringList.AddRange(lightsPerString.Select(p => Prop.IsRgbPixels ? p : 1));
    }

    /// <summary>
    /// Paint diagram to represent this Circles/Nested, using ParmInfo[?].Value
    /// to get circle diameter percentages.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SkiaSharp.SKCanvas g, int wi, int ht)
    {
        using var font = new SKFont(DiagramTypefaceStandard, 12);
        using var textPaint = CreateDiagramTextPaint(font);
        using var paint = CreateDiagramLinePaint();
        // Leaves a 2px margin on each side.
        float diameter = Math.Min(wi, ht) - 4;
        var circles = NodesPerStringList.Count;
        if (diameter < 10 || circles < 1)
            return;
        // Inner diameter from the percentage, e.g. 40% of 200 gives 80.
        float inner = ParmInfo[0].Value / 100.0f * diameter;
        float x = wi / 2f, y = ht / 2f;
        for (int c = 0; c < circles; c++)
        {
            // the line diameter
            var ptg = circles < 2 ? 0 : (float)c / (circles - 1);
            // Evenly spaced from outer to inner: 3 circles with diameter 200 and inner 80 give
            // 200, 140, 80.
            var d = diameter - (diameter - inner) * ptg;
            g.DrawCircle(x, y, d / 2, paint);
        }
        var startingAngle = StartAngle;
        // The "1" label sits 10 degrees past the start angle, or 20 degrees before it for CCW, on
        // the starting circle at 85% of its radius.
        var angle = Degrees2Radians(IsCCW ? startingAngle - 20 : startingAngle + 10);
        var radius = (InsideOut && circles > 1 ? inner : diameter) / 2 * 0.85f;
        var typeX = wi / 2.0f - 4 + radius * (float)Math.Cos(angle);
        var typeY = ht / 2.0f + 4 + radius * (float)Math.Sin(angle);
        g.DrawText("1", typeX, typeY, textPaint);
    }

    /// <summary>
    /// Generate a list of coordinates and layout of (usually GRB) nodes,
    /// with inside/outside and CW/CCW information.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        // Refreshed first so the circle counts match the current parameters.
        UpdateNodesPerString();

        // Inner radius in unit space where the outer circle is 0.5, e.g. 40% gives 0.2.
        double inner = ParmInfo[0].Value / 100.0f * 0.5;
        var circles = NodesPerStringList.Count;

        if (circles < 1)
            return;

        // one buffer row per circle
        var maxLgts = NodesPerStringList.Max();

        // Buffer width is the largest light count and the height is one row per circle.
        SetBufferSize(maxLgts, circles);
        // Outside-in starts put the outer circle on the last buffer row and move up from there.
        var bufY = circles - 1;
        int bufYChg = -1;

        double radius = 0.5;
        // Equal radius steps, e.g. 3 circles with inner 0.2 give 0.5, 0.35, 0.2; a single circle
        // stays at 0.5.
        double changeRadius = circles > 1 ? (0.5 - inner) / (circles - 1) : 0;
        // Inside-out starts at the inner radius, grows outward, and fills buffer rows from 0.
        if (circles > 1 && InsideOut)
        {
            radius = inner;
            changeRadius = -changeRadius;
            bufY = 0;
            bufYChg = 1;
        }

        for (int n = 0; n < circles; n++)
        {
            // The loop index selects the light count, so circle order follows the start choice.
            InitCircle(radius, n, bufY, nodes);

            radius -= changeRadius;
            bufY += bufYChg;
        }
    }

    /// <summary>
    /// Generate the nodes and their screen coordinates for one circle
    /// (optionally counterclockwise), starting at the specified angle.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void InitCircle(double radius, int stringNumber, int bufY, PropNodeCollection nodes)
    {
        int lightCount = lightsPerString[stringNumber];
        if (lightCount < 1)
            return;

        // RGB gives one node per light with one position each; non-RGB gives one node holding
        // every position.
        int lightsPer2d = Prop.IsRgbPixels ? 1 : lightCount;
        int bufxCount = Prop.IsRgbPixels ? lightCount : 1;

        // Offset relative to Top, so Top starts at 0 and Bottom at 180 degrees.
        double currAngle = Degrees2Radians(StartAngle - 270);
        double angleChg = Radians360 / lightCount;
        var dir = 1;
        if (IsCCW)
        {
            angleChg *= -1;
            dir = -1;
        }
        // CCW fills buffer columns from the right end.
        var currBufx = dir < 0 ? bufxCount - 1 : 0;
        var channels = Prop.ChannelsPerNode;

        // non-RGB strings get a single node holding all light positions of the circle
        for (int n = 0; n < bufxCount; n++)
        {
            // Spreads nodes across the full buffer width, e.g. width 50 with 25 lights gives
            // columns 0, 2, 4 and so on.
            int bufX = currBufx * BufferWi / bufxCount;

            // add nodes and screen coordinates to describe this circle
            PropNodeClass nodeInfo = new PropNodeClass(stringNumber, channels, bufX, bufY);
            nodeInfo.SetNodeChannels(n, Prop.ChannelInfo);
            nodes.AddNode(nodeInfo);
            currBufx += dir;
            for (int p = 0; p < lightsPer2d; p++)
            {
                // generates points around the circle
                var newX = radius * Math.Sin(currAngle);
                var newY = radius * Math.Cos(currAngle);

                nodeInfo.AppendScreenCoord((float)newX, (float)newY, 1);
                currAngle += angleChg;
            }
        }
    }
}
