/*
 * Builds a preview shape from a user-edited grid in which each cell may name a string and node
 * number. It turns those cells into nodes, buffer points and screen coordinates. InitShape reads
 * CustomGrid and creates nodes in node-number order. It also keeps the inherited freeform line
 * points in step with the screen coordinates it produces, and UpdateScreenCoordinates then hands
 * those line points out one per coordinate in node order. The MultiNode parameter decides whether
 * extra cells of one node become further screen coordinates or buffer points only, and the
 * ForSuperStar XML attribute can set it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Preview;

public class ShapeAdvanced : ShapeFreeform, IShapeCustom
{
    /// <summary>
    /// Set by InitShape to the number of screen coordinates created, so it keeps its previous value
    /// when there is no grid.
    /// </summary>
    private int minLinePoints;
    public CustomLayout CustomGrid { get; }

    public override int MinLinePoints => minLinePoints;

    public override string[] StartLocations => ShapeBase.StartLocationsNA;

    public override SKSize DefaultSize => CustomGrid.DefaultSize;

    protected override ShapeParameter[] ParmInfo { get; }

    protected ShapeParameter MultiNode { get; } =
        new(0, 1, 0, _ => "Allow Multi-node (0=no, 1=yes)");

    public ShapeAdvanced(PropClass prop) : base(prop)
    {
        CustomGrid = new CustomLayout(this, "Edit Advanced Buffer Layout");
        ParmInfo = [MultiNode];
    }

    internal override void InitShape(PropNodeCollection nodes)
    {
        // Without a grid, the node collection and the buffer size are left as they were.
        if (CustomGrid.GridArray == null)
            return;
        // Width starts at 1 so an empty or all-null grid still gives a nonzero buffer width, and
        // it grows to the longest row.
        var width = 1;
        var height = CustomGrid.GridArray.Length;
        var cellsByNode = new Dictionary<ShapeCustomNode, List<SKPointI>>();
        for (var y = 0; y < height; y++)
        {
            var row = CustomGrid.GridArray[y];
            if (row == null)
                continue;
            if (row.Length > width)
                width = row.Length;
            for (var x = 0; x < row.Length; x++)
            {
                var customNode = row[x];
                // Cells numbered zero or below are empty. The remaining cells are grouped per
                // node, so a node named in several cells collects all of them in row-then-column
                // order.
                if (customNode.StringAndNodeNum <= 0)
                    continue;
                if (!cellsByNode.TryGetValue(customNode, out var pts))
                {
                    pts = [];
                    cellsByNode.Add(customNode, pts);
                }

                // Rows are flipped so the first grid row is the top: with a height of 3, row 0
                // maps to y = 2.
                pts.Add(new SKPointI(x, height - y - 1));
            }
        }

        var screenPointCount = 0;
        var channelsPerNode = Prop.ChannelsPerNode;
        // Nodes are added in ascending StringAndNodeNum order, and the first cell found for each
        // node sets its position.
        foreach (var customNode in cellsByNode.Keys.OrderBy(n => n.StringAndNodeNum))
        {
            var pts = cellsByNode[customNode];
            var node = new PropNodeClass(customNode.StringNum, channelsPerNode, pts[0].X, pts[0].Y);
            node.SetNodeChannels(customNode.NodeNum, Prop.ChannelInfo);
            nodes.AddNode(node);
            for (var i = 0; i < pts.Count; i++)
            {
                var pt = pts[i];
                // With MultiNode at 1, only a node's first cell gets a screen coordinate, and its
                // later cells are added as buffer points only.
                if (i > 0 && MultiNode.Value == 1)
                {
                    node.BufferPoints.Add(pt);
                    continue;
                }

                // Cell centres are scaled into the range -0.5 to 0.5: with a width of 4, x = 0
                // gives 0.5 / 4 - 0.5 = -0.375.
                var sx = (pt.X + 0.5f) / width - 0.5f;
                var sy = (pt.Y + 0.5f) / height - 0.5f;
                node.AppendScreenCoord(sx, sy);
                screenPointCount++;
                // A line point is appended only once the coordinate count passes the points
                // already held, so existing points keep their places.
                if (screenPointCount > FreeformPointsProtected.Count)
                    AddLinePoint(sx, sy);
            }
        }

        SetBufferSize(width, height);
        // Surplus points are trimmed so the list is no longer than the screen coordinate count
        // that UpdateScreenCoordinates indexes through.
        if (FreeformPointsProtected.Count > screenPointCount)
            FreeformPointsProtected.RemoveRange(screenPointCount, FreeformPointsProtected.Count - screenPointCount);
        UpdateScreenCoordinates(nodes.Nodes);
        // One line point per screen coordinate is the least this shape accepts.
        minLinePoints = screenPointCount;
    }

    public override void PaintShapeDiagram(SKCanvas g, int width, int height)
    {
        DrawCustomGrid(g, width, height, CustomGrid);
    }

    internal override void UpdateNodesPerString()
    {
        NodesPerStringList.Clear();
        NodesPerStringList.AddRange(CustomGrid.NodesPerString);
    }

    protected override void ReadXmlAttributes(XmlReader reader)
    {
        base.ReadXmlAttributes(reader);
        var forSuperStar = false;
        // MultiNode changes only when the attribute is present, with true giving 1 and false
        // giving 0.
        if (XmlUtils.ReadBool(reader, "ForSuperStar", ref forSuperStar))
            MultiNode.Value = forSuperStar ? 1 : 0;
        CustomGrid.ReadXmlAttributes(reader);
    }

    protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
    {
        // Line points are consumed in node order and then coordinate order, matching the order
        // InitShape created them, so point k drives the k-th coordinate overall.
        var pointIndex = 0;
        for (var i = 0; i < nodes.Count; i++)
        for (var j = 0; j < nodes[i].ScreenCoords.Count; j++)
        {
            nodes[i].ScreenCoords[j].UpdateBase(FreeformPointsProtected[pointIndex]);
            pointIndex++;
        }

        Prop.UpdateScreenCoordinates(nodes);
    }

    protected override void WriteXmlAttributes(XmlWriter writer)
    {
        base.WriteXmlAttributes(writer);
        CustomGrid.WriteXmlAttributes(writer);
    }

    /// <summary>
    /// Base points pass through unchanged.
    /// </summary>
    protected override SKPoint ConvertBaseToScreen(SKPoint basePt)
    {
        return basePt;
    }
}
