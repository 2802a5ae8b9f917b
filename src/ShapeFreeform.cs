using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// Base for shapes laid out from a list of points the user places. The points are kept in screen
/// coordinates, so moving, rotating and scaling act on the points themselves and the base-to-screen
/// conversion is the identity.
/// </summary>
public abstract class ShapeFreeform : ShapeBase
{
    private const string PointsAttribute = "Points";

    protected ShapeFreeform(PropClass prop) : base(prop)
    {
        FreeformPoints = FreeformPointsProtected.AsReadOnly();
    }

    /// <summary>
    /// The points in screen coordinates, in the order the nodes run along them.
    /// </summary>
    public IReadOnlyList<SKPoint> FreeformPoints { get; }

    protected List<SKPoint> FreeformPointsProtected { get; } = new();

    /// <summary>
    /// The fewest points the shape accepts.
    /// </summary>
    public virtual int MinLinePoints => 2;

    public virtual bool CanAddPoints => false;

    public virtual bool CanDeletePoints => false;

    /// <summary>
    /// What a point is called in the editor.
    /// </summary>
    public virtual string VertexName => "point";

    /// <summary>
    /// Adds a point at the end of the list; the nodes are laid out again the next time the shape
    /// is built.
    /// </summary>
    public void AddLinePoint(float x, float y)
    {
        FreeformPointsProtected.Add(new SKPoint(x, y));
    }

    /// <summary>
    /// Inserts a point before the point at linePointIndex, halfway from the previous point, and
    /// returns its index, or -1 when no point can be added there.
    /// </summary>
    public virtual int InsertNewPoint(int linePointIndex)
    {
        int count = FreeformPointsProtected.Count;
        if (!CanAddPoints || linePointIndex < 0 || linePointIndex > count)
        {
            return -1;
        }

        SKPoint newPoint;
        if (linePointIndex > 0 && linePointIndex < count)
        {
            newPoint = DotNetShared.MathUtils.Interpolate(FreeformPointsProtected[linePointIndex - 1],
                FreeformPointsProtected[linePointIndex], 0.5f);
        }
        else if (count > 0)
        {
            var near = FreeformPointsProtected[Math.Min(linePointIndex, count - 1)];
            newPoint = new SKPoint(near.X + (near.X > 0 ? -0.05f : 0.05f), near.Y + (near.Y > 0 ? -0.05f : 0.05f));
        }
        else
        {
            newPoint = SKPoint.Empty;
        }

        FreeformPointsProtected.Insert(linePointIndex, newPoint);
        UpdateNumberOfSegments();
        return linePointIndex;
    }

    /// <summary>
    /// Brings the shape's parameters in line with the number of points, then rebuilds the nodes.
    /// </summary>
    public virtual void UpdateNumberOfSegments()
    {
        Prop.UpdateShape();
    }

    public override void MoveBy(float dx, float dy) =>
        TransformPoints(pt => new SKPoint(pt.X + dx, pt.Y + dy));

    public override void RotateBy(double centerX, double centerY, double deltaRadians)
    {
        double cos = Math.Cos(deltaRadians);
        double sin = Math.Sin(deltaRadians);
        TransformPoints(pt =>
        {
            double x = pt.X - centerX;
            double y = pt.Y - centerY;
            return new SKPoint((float)(centerX + x * cos - y * sin), (float)(centerY + x * sin + y * cos));
        });
    }

    public override void ScaleBy(double centerX, double centerY, double ratioX, double ratioY) =>
        TransformPoints(pt => new SKPoint((float)(centerX + (pt.X - centerX) * ratioX),
            (float)(centerY + (pt.Y - centerY) * ratioY)));

    /// <summary>
    /// Sets the base point of every screen coordinate from the freeform points, then has the prop
    /// recompute its boundaries.
    /// </summary>
    protected abstract void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes);

    /// <summary>
    /// Makes the point list exactly pointCount long, then creates nodeCount nodes on one string
    /// and lays them out. With no points at all, a straight line across the default prop area is
    /// used, running from the start location; missing points continue on from the last ones, and
    /// surplus points are dropped from the end.
    /// </summary>
    internal void InitLines(int pointCount, int nodeCount, PropNodeCollection nodes)
    {
        EnsurePointCount(pointCount);
        if (nodeCount < 1)
        {
            return;
        }

        int coordsPerNode = nodes.CreateNodes(1, nodeCount, Prop.ChannelsPerNode, Prop.IsRgbPixels, Prop.ChannelInfo);
        var nodeList = nodes.Nodes;
        string startLocation = Prop.StartLocation;
        bool vertical = startLocation is "Top" or "Bottom";
        bool reversed = startLocation is "Right" or "Top";
        int count = nodeList.Count;
        if (vertical)
        {
            SetBufferSize(1, count);
        }
        else
        {
            SetBufferSize(count, 1);
        }

        for (int i = 0; i < count; i++)
        {
            // Buffer row 0 is the bottom and column 0 the left, so a Top or Right start counts
            // down from the far end.
            int pos = reversed ? count - i - 1 : i;
            nodeList[i].UpdateBufferPoint(vertical ? 0 : pos, vertical ? pos : 0);
            for (int j = 0; j < coordsPerNode; j++)
            {
                nodeList[i].AppendScreenCoord(0, 0);
            }
        }

        UpdateScreenCoordinates(nodeList);
    }

    /// <summary>
    /// Places screen coordinates along the segment p0 to p1, one every step. remaining is how far
    /// past p0 the next one goes; on return it is the distance left over into the next segment.
    /// nodeIndex counts the screen coordinates of all nodes in turn and is advanced past those
    /// placed here.
    /// </summary>
    protected void DrawLine(IReadOnlyList<PropNodeClass> nodes, SKPoint p0, SKPoint p1, double step,
        ref double remaining, ref int nodeIndex)
    {
        double length = SKPoint.Distance(p0, p1);
        double distance = Math.Max(0, remaining);
        while (distance <= length)
        {
            var coord = GetScreenPoint(nodes, nodeIndex);
            if (coord == null)
            {
                break;
            }

            double t = length > 0 ? distance / length : 0;
            coord.UpdateBase(p0.X + (p1.X - p0.X) * t, p0.Y + (p1.Y - p0.Y) * t);
            nodeIndex++;
            if (step <= 0)
            {
                // A zero step (a line of no length) stacks every remaining coordinate on p0.
                continue;
            }

            distance += step;
        }

        remaining = distance - length;
    }

    protected override SKPoint ConvertBaseToScreen(SKPoint basePt) => basePt;

    /// <summary>
    /// Moves every point, then lays the nodes out along them again. The nodes are built first, so
    /// any default points exist before they are moved.
    /// </summary>
    private void TransformPoints(Func<SKPoint, SKPoint> transform)
    {
        var nodes = Prop.NodeList;
        for (int i = 0; i < FreeformPointsProtected.Count; i++)
        {
            FreeformPointsProtected[i] = transform(FreeformPointsProtected[i]);
        }

        UpdateScreenCoordinates(nodes);
    }

    protected override void ReadXmlAttributes(XmlReader reader)
    {
        var attr = reader.GetAttribute(PointsAttribute);
        if (attr == null)
        {
            return;
        }

        FreeformPointsProtected.Clear();
        foreach (var pair in attr.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var xy = pair.Split(',');
            if (xy.Length >= 2 &&
                float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
                float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                FreeformPointsProtected.Add(new SKPoint(x, y));
            }
        }
    }

    /// <summary>
    /// Writes the points as "x,y;x,y;..." in invariant culture.
    /// </summary>
    protected override void WriteXmlAttributes(XmlWriter writer)
    {
        writer.WriteAttributeString(PointsAttribute, string.Join(";", FreeformPointsProtected.Select(pt =>
            pt.X.ToString("R", CultureInfo.InvariantCulture) + "," + pt.Y.ToString("R", CultureInfo.InvariantCulture))));
    }

    /// <summary>
    /// Returns the index'th screen coordinate counting through all nodes in order, or null past
    /// the last one.
    /// </summary>
    private static PropNodeClass.ScreenPoint? GetScreenPoint(IReadOnlyList<PropNodeClass> nodes, int index)
    {
        if (index < 0 || nodes.Count == 0)
        {
            return null;
        }

        // Nodes made by InitLines all hold the same number of coordinates, so try that first.
        int perNode = nodes[0].ScreenCoords.Count;
        if (perNode > 0 && index / perNode < nodes.Count &&
            nodes[index / perNode].ScreenCoords.Count == perNode)
        {
            return nodes[index / perNode].ScreenCoords[index % perNode];
        }

        foreach (var node in nodes)
        {
            if (index < node.ScreenCoords.Count)
            {
                return node.ScreenCoords[index];
            }

            index -= node.ScreenCoords.Count;
        }

        return null;
    }

    private void EnsurePointCount(int pointCount)
    {
        pointCount = Math.Max(0, pointCount);
        if (FreeformPointsProtected.Count > pointCount)
        {
            FreeformPointsProtected.RemoveRange(pointCount, FreeformPointsProtected.Count - pointCount);
            return;
        }

        if (FreeformPointsProtected.Count == pointCount)
        {
            return;
        }

        // The default line runs through the centre of the default prop area, from the start
        // location's side to the other side.
        var left = DefaultLowerLeft.X;
        var bottom = DefaultLowerLeft.Y;
        var size = DefaultPropSize;
        var startLocation = Prop.StartLocation;
        SKPoint start, end;
        switch (startLocation)
        {
            case "Right":
                start = new SKPoint(left + size.Width, bottom + size.Height / 2);
                end = new SKPoint(left, bottom + size.Height / 2);
                break;
            case "Bottom":
                start = new SKPoint(left + size.Width / 2, bottom);
                end = new SKPoint(left + size.Width / 2, bottom + size.Height);
                break;
            case "Top":
                start = new SKPoint(left + size.Width / 2, bottom + size.Height);
                end = new SKPoint(left + size.Width / 2, bottom);
                break;
            default:
                start = new SKPoint(left, bottom + size.Height / 2);
                end = new SKPoint(left + size.Width, bottom + size.Height / 2);
                break;
        }

        if (FreeformPointsProtected.Count == 0)
        {
            // A single point sits halfway along the default line.
            for (int i = 0; i < pointCount; i++)
            {
                FreeformPointsProtected.Add(DotNetShared.MathUtils.Interpolate(start, end,
                    pointCount == 1 ? 0.5f : (float)i / (pointCount - 1)));
            }

            return;
        }

        // Carry on in the direction of the last step, or one default step from a single point.
        var defaultStep = new SKPoint((end.X - start.X) / Math.Max(1, pointCount - 1),
            (end.Y - start.Y) / Math.Max(1, pointCount - 1));
        var last = FreeformPointsProtected[^1];
        var delta = defaultStep;
        if (FreeformPointsProtected.Count >= 2)
        {
            var prev = FreeformPointsProtected[^2];
            var lastStep = new SKPoint(last.X - prev.X, last.Y - prev.Y);
            if (lastStep.Length > 0)
            {
                delta = lastStep;
            }
        }

        while (FreeformPointsProtected.Count < pointCount)
        {
            last = new SKPoint(last.X + delta.X, last.Y + delta.Y);
            FreeformPointsProtected.Add(last);
        }
    }
}
