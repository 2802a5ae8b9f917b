using System;
using System.Collections.Generic;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// Freeform line prop whose points are joined one after another into a single polyline, so n
/// segments use n+1 points. The nodes are spread evenly along the whole line.
/// </summary>
public class ShapeLines__Connected : ShapeFreeform
{
    /// <summary>
    /// Index 0 is the segment count and index 1 the total node count, the same positions as in
    /// ShapeLines__Unconnected.
    /// </summary>
    private readonly ShapeParameter[] parmInfo =
    {
        new(1, 1000, 1, _ => "# of segments"),
        new(1, 9999, 50, shape => $"{shape.NumberLabel}{shape.NodeLabel} total")
    };

    public ShapeLines__Connected(PropClass prop) : base(prop)
    {
    }

    public override string[] StartLocations => Prop.StringType != PropStringType.RGB
        ? StartLocationsNA
        : StartLocationsLeftRightBottomTop;

    public override int MinLinePoints => LinePointsRequired(parmInfo[0].Minimum);

    public override bool CanAddPoints => FreeformPoints.Count < LinePointsRequired(parmInfo[0].Maximum);

    public override bool CanDeletePoints => FreeformPoints.Count > MinLinePoints;

    protected override ShapeParameter[] ParmInfo => parmInfo;

    public override void UpdateNumberOfSegments()
    {
        ParmInfo[0].Value = FreeformPointsProtected.Count - 1;
        Prop.UpdateShape();
    }

    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(1, ParmInfo[1].Value);
    }

    /// <summary>
    /// Paints a zigzag of joined segments, at most 18, across or down the diagram.
    /// </summary>
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        using var paint = CreateDiagramLinePaint();

        int segmentCount = Math.Min(18, ParmInfo[0].Value);
        bool vertical = Prop.StartLocation is "Top" or "Bottom";
        float along = vertical ? ht : wi;
        float across = vertical ? wi : ht;
        float step = along / segmentCount;
        float amplitude = segmentCount > 1 ? across / 8 : 0;

        using var path = new SKPath();
        for (int i = 0; i <= segmentCount; i++)
        {
            float a = i * step;
            float b = across / 2 + (i % 2 == 0 ? amplitude : -amplitude);
            var pt = vertical ? new SKPoint(b, a) : new SKPoint(a, b);
            if (i == 0)
            {
                path.MoveTo(pt);
            }
            else
            {
                path.LineTo(pt);
            }
        }

        g.DrawPath(path, paint);
        DrawStdStart(g, wi, ht);
    }

    internal override void InitShape(PropNodeCollection nodes)
    {
        InitLines(LinePointsRequired(ParmInfo[0].Value), ParmInfo[1].Value, nodes);
    }

    protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
    {
        int lastIndex = FreeformPointsProtected.Count - 1;

        double lineLength = 0;
        for (int index = 0; index < lastIndex; index++)
        {
            lineLength += SKPoint.Distance(FreeformPointsProtected[index], FreeformPointsProtected[index + 1]);
        }

        // As in ShapeLines__Unconnected: the 0.99999 factor keeps the last node from being lost to
        // rounding at the far end, and a single node gets a step longer than the line.
        double step = ParmInfo[1].Value <= 1 ? lineLength + 1 : lineLength / (ParmInfo[1].Value - 1) * .99999;
        double remaining = 0;
        int nodeIndex = 0;
        for (int index = 0; index < lastIndex; index++)
        {
            DrawLine(nodes, FreeformPointsProtected[index], FreeformPointsProtected[index + 1], step, ref remaining, ref nodeIndex);
        }

        Prop.UpdateScreenCoordinates(nodes);
    }

    private static int LinePointsRequired(int numSegments) => numSegments + 1;
}
