/*
 * Lays the nodes of an arch prop along an upper half-ellipse spanning -0.5 to 0.5 horizontally,
 * and draws a matching diagram of one or more arcs. The two parameters, sections and nodes per
 * section, feed both the nodes-per-string count and InitShape. InitShape creates the nodes, gives
 * each one a column in a one-row buffer and appends a screen coordinate per node coordinate. The
 * Left or Right start location decides from which end positions and buffer columns are numbered. A
 * subclass fixes the section count at two and places the second half of its nodes from the far end
 * back.
 */
using System;
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Preview;

public class ShapeArch : ShapeWithOffset
{
    /// <summary>
    /// Also used as the starting vertical scale, so a new arch is half as tall as it is wide.
    /// </summary>
    protected const float DefaultHeight = 0.5f;
    /// <summary>
    /// Start choices are offered except for non-RGB strings with a single section.
    /// </summary>
    public override string[] StartLocations =>
        Prop.StringType != PropStringType.RGB && ParmInfo[0].Value <= 1
            ? ShapeBase.StartLocationsNA
            : ShapeBase.StartLocationsLeftRight;

    public override SKSize DefaultSize => new(1, DefaultHeight);

    [field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected override ShapeParameter[] ParmInfo { get; } =
    [
        new(1, 50, 1, _ => "# of Sections"),
        new(1, 1000, 50, shape => shape.NumberLabel + shape.NodeLabel + " per Section")
    ];

    public ShapeArch(PropClass prop) : base(prop)
    {
        ScaleY = DefaultHeight;
    }

    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(ParmInfo[0].Value, ParmInfo[1].Value);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        using var font = new SKFont(ShapeBase.DiagramTypefaceStandard, 12);
        using var textPaint = ShapeBase.CreateDiagramTextPaint(font);
        using var linePaint = ShapeBase.CreateDiagramLinePaint(3);
        var height = ht * 0.8f;
        // The diagram draws at most 16 arcs, whatever the section count.
        var numberOfArches = Math.Max(1, Math.Min(16, ParmInfo[0].Value));
        var sweep = 180f / numberOfArches;
        // When there are several arcs, each fills 90% of its share, and start centres that fill:
        // with 4 sections, sweep is 45, fill is 40.5 and the first arc starts at 182.25 degrees.
        var fill = numberOfArches == 1 ? sweep : sweep * 0.9f;
        var start = 180 + (sweep - fill) / 2f;
        var arcWidth = wi - 2.0f;
        if (arcWidth > 0.0f)
            for (var i = 0; i < numberOfArches; i++)
            {
                // The bounding rectangle is twice the drawn height and extends below the canvas,
                // so the sweep from 180 to 360 degrees traces only its upper half.
                var r = SKRect.Create(1, ht - height, arcWidth, height * 2);
                g.DrawArc(r, start, fill, false, linePaint);
                start += sweep;
            }

        // The "1" label marks the end the string starts from, and any other start value draws no
        // label.
        switch (Prop.StartLocation)
        {
            case "Left":
                g.DrawText("1", 7, ht - 15, textPaint);
                break;
            case "Right":
                g.DrawText("1", wi - 16, ht - 15, textPaint);
                break;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        // Zero sections or zero nodes leaves the collection empty.
        var numberOfNodes = ParmInfo[0].Value * ParmInfo[1].Value;
        if (numberOfNodes < 1)
            return;
        var coordsPerNode = nodes.CreateNodes(ParmInfo[0].Value, ParmInfo[1].Value, Prop.ChannelsPerNode,
            Prop.IsRgbPixels, Prop.ChannelInfo);
        var nodeCount = nodes.Nodes.Count;
        // The buffer is a single row with one column per node.
        SetBufferSize(nodeCount, 1);
        var stringStartsLeft = Prop.StartLocation != "Right";
        // Starting at Right, positions are taken from the last one down, so node 0 sits at the
        // right end and takes the last buffer column.
        var offset = stringStartsLeft ? 0 : numberOfNodes - 1;
        var add = stringStartsLeft ? 1 : -1;
        for (var i = 0; i < nodeCount; ++i)
        {
            nodes.Nodes[i].UpdateBufferPoint(stringStartsLeft ? i : nodeCount - i - 1, 0);
            for (var j = 0; j < coordsPerNode; ++j)
            {
                // The fraction runs from 0 to 1 across all positions and maps onto a half turn:
                // fraction 0.5 gives x = 0 and y = 0.5 at the apex, while 0 and 1 give the ends at
                // y = -0.5.
                var fraction = numberOfNodes == 1 ? 0.0f : (float)offset / (numberOfNodes - 1);
                var angle = Math.PI * fraction;
                var x = (float)(-0.5 * Math.Cos(angle));
                var y = (float)Math.Sin(angle) - 0.5f;
                nodes.Nodes[i].AppendScreenCoord(x, y);
                offset += add;
            }
        }
    }

}

public class ShapeArch_Opposing_Strings : ShapeArch
{
    public override string[] StartLocations =>
        Prop.StringType != PropStringType.RGB && ParmInfo[0].Value <= 1
            ? ShapeBase.StartLocationsNA
            : ShapeBase.StartLocationsLeftRight;

    /// <summary>
    /// A minimum and maximum of 2 fix the section count at two.
    /// </summary>
    [field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected override ShapeParameter[] ParmInfo { get; } =
    [
        new(2, 2, 2, _ => "# of Sections"),
        new(1, 1000, 50, shape => shape.NumberLabel + shape.NodeLabel + " per Section")
    ];

    public ShapeArch_Opposing_Strings(PropClass prop) : base(prop)
    {
        ScaleY = DefaultHeight;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        var numberOfNodes = ParmInfo[0].Value * ParmInfo[1].Value;
        if (numberOfNodes < 1)
            return;
        var coordsPerNode = nodes.CreateNodes(ParmInfo[0].Value, ParmInfo[1].Value, Prop.ChannelsPerNode,
            Prop.IsRgbPixels, Prop.ChannelInfo);
        var nodeCount = nodes.Nodes.Count;
        SetBufferSize(nodeCount, 1);
        var stringStartsLeft = Prop.StartLocation != "Right";
        var offset = stringStartsLeft ? 0 : numberOfNodes - 1;
        var add = stringStartsLeft ? 1 : -1;
        // Nodes before halfCount are placed in order and the rest in reverse, so the second half
        // starts at the far end and meets the first half near the middle.
        var halfCount = nodeCount / 2;
        for (var i = 0; i < nodeCount; ++i)
        {
            // With 10 nodes, i = 5 maps to node 9 and i = 9 maps to node 5, so screen positions
            // fill from the far end back; each node's buffer column follows its screen position.
            var nodeIndex = i < halfCount ? i : nodeCount - 1 - i + halfCount;
            nodes.Nodes[nodeIndex].UpdateBufferPoint(stringStartsLeft ? i : nodeCount - i - 1, 0);
            for (var j = 0; j < coordsPerNode; ++j)
            {
                var fraction = numberOfNodes == 1 ? 0.0f : (float)offset / (numberOfNodes - 1);
                var angle = Math.PI * fraction;
                var x = (float)(-0.5 * Math.Cos(angle));
                var y = (float)Math.Sin(angle) - 0.5f;
                nodes.Nodes[nodeIndex].AppendScreenCoord(x, y);
                offset += add;
            }
        }
    }
}
