/*
 * Models a prop as a freeform list of individually placed bulb points, and parameter 0 always
 * tracks how many points there are. Adding a point goes through InsertNewPoint, which calls
 * UpdateNumberOfSegments to copy the point count into the parameter and then asks the prop to
 * rebuild. InitShape uses that count as the number of lines. UpdateScreenCoordinates then hands
 * the freeform points, in order, to the node screen coordinates. The diagram draws up to 20 small
 * squares in a row or a column.
 */
using ZenriVel.DotNetShared;
using System;
using System.Collections.Generic;
namespace ZenriVel.Preview;
/// <summary>
/// A prop shape of type Bulbs.
/// </summary>
public class ShapeBulbs : ShapeFreeform
{
    public ShapeBulbs(PropClass prop) : base(prop) { }

    /// <summary>
    /// The single parameter holds the bulb count; its Minimum feeds MinLinePoints and its Maximum
    /// caps CanAddPoints.
    /// </summary>
    private readonly ShapeParameter[] parmInfo = new ShapeParameter[]
    {
        new(1, 999, 1, shape => $"{shape.NumberLabel}{shape.NodeLabel}", 0),
    };

    /// <summary>
    /// A choice of start side is offered only for RGB strings or when there is more than one bulb;
    /// otherwise the not-applicable list is returned.
    /// </summary>
    public override string[] StartLocations => Prop.StringType == PropStringType.RGB || ParmInfo[0].Value > 1
                ? StartLocationsLeftRightBottomTop
                : StartLocationsNA;

    public override int MinLinePoints => parmInfo[0].Minimum;

    public override bool CanAddPoints => FreeformPoints.Count < parmInfo[0].Maximum;

    public override bool CanDeletePoints => FreeformPoints.Count > MinLinePoints;

    public override string VertexName => "bulb";

    protected override ShapeParameter[] ParmInfo => parmInfo;

    public override int InsertNewPoint(int linePointIndex)
    {
        int newPointIdx = -1;
        // Returns -1 and changes nothing when the shape is full or the index is negative.
        if (CanAddPoints && linePointIndex >= 0)
        {
            var ptPrev = FreeformPointsProtected[linePointIndex];
            // Each axis is nudged 0.05 toward the origin so the new bulb does not sit on top of
            // its neighbour, e.g. previous (0.3, -0.2) gives (0.25, -0.15).
            var xOfs = ptPrev.X > 0 ? -0.05f : 0.05f;
            var yOfs = ptPrev.Y > 0 ? -0.05f : 0.05f;
            var ptNew = new SkiaSharp.SKPoint(ptPrev.X + xOfs, ptPrev.Y + yOfs);
            // Inserting at linePointIndex gives the new point that index and moves the previous
            // point to index + 1.
            FreeformPointsProtected.Insert(linePointIndex, ptNew);
            newPointIdx = linePointIndex;
            UpdateNumberOfSegments();
        }

        return newPointIdx;
    }

    public override void UpdateNumberOfSegments()
    {
        // The count must be stored before Prop.UpdateShape, because the rebuild reads
        // ParmInfo[0].Value in InitShape and UpdateNodesPerString.
        ParmInfo[0].Value = FreeformPointsProtected.Count;
        Prop.UpdateShape();
    }

    /// <summary>
    /// Number of nodes per string for the shape.
    /// </summary>
    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(1, ParmInfo[0].Value);
    }

    /// <summary>
    /// Paint sample with the number of bulbs.
    /// </summary>
    public override void PaintShapeDiagram(SkiaSharp.SKCanvas g, int wi, int ht)
    {
        using SkiaSharp.SKPaint paint = new();
        paint.Color = SkiaSharp.SKColors.Black;
        paint.StrokeWidth = 0;
        paint.Style = SkiaSharp.SKPaintStyle.Fill;

        float halfWidth = wi / 2f;
        float halfHeight = ht / 2f;
        // Capped at 20 squares, e.g. ht 100 with 5 bulbs gives incr 20 and centres at y 10, 30,
        // 50, 70, 90.
        var points = Math.Min(20, ParmInfo[0].Value);
        float x, y;
        switch (Prop.StartLocation)
        {
            // Top and Bottom starts stack the squares vertically; every other start lays them out
            // horizontally.
            case "Top":
            case "Bottom":
                {
                    var incr = (float)ht / points;
                    x = halfWidth;
                    y = incr / 2;
                    for (int i = 0; i < points; i++)
                    {
                        // A 4x4 square centred on the current point.
                        g.DrawRect(x - 2, y - 2, 4, 4, paint);
                        y += incr;
                    }
                }
                break;
            default:
                {
                    var incr = (float)wi / points;
                    x = incr / 2;
                    y = halfHeight;
                    for (int i = 0; i < points; i++)
                    {
                        g.DrawRect(x - 2, y - 2, 4, 4, paint);
                        x += incr;
                    }
                }
                break;
        }
        DrawStdStart(g, wi, ht);
    }

    /// <summary>
    /// The bulb count is passed for both arguments, so the line count follows the freeform points.
    /// </summary>
    internal override void InitShape(PropNodeCollection nodes)
    {
        // number of bulbs determined by freeform points
        InitLines(ParmInfo[0].Value, ParmInfo[0].Value, nodes);
    }

    protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
    {
        // sc runs across all strings, so every screen coordinate takes the next freeform point;
        // the total number of coordinates must not exceed the point count.
        int sc = 0;
        for (int stringNum = 0; stringNum < nodes.Count; stringNum++)
        {
            // typically only 1 node per string
            for (int p = 0; p < nodes[stringNum].ScreenCoords.Count; p++)
                nodes[stringNum].ScreenCoords[p].UpdateBase(FreeformPointsProtected[sc++]);
        }

        // Passed to the prop only after every base position has been set.
        Prop.UpdateScreenCoordinates(nodes);
    }

    /// <summary>
    /// Freeform points are already in screen space, so no conversion is applied.
    /// </summary>
    protected override SkiaSharp.SKPoint ConvertBaseToScreen(SkiaSharp.SKPoint basePt) => basePt;
}
