using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// Base for matrices fitted into a four-corner quad. FreeformPoints holds the corners clockwise
/// from the top left: 0 top left, 1 top right, 2 bottom right, 3 bottom left. Base points run from
/// 0 to 1, (0, 0) being the bottom-left corner and (1, 1) the top-right one.
/// </summary>
public abstract class ShapeFreeformQuad : ShapeFreeform
{
    private const int CornerCount = 4;

    protected ShapeFreeformQuad(PropClass prop) : base(prop)
    {
        ParmInfo = new[]
        {
            StringCount, LightsPerString, FoldCount, Alternate
        };
    }

    public ShapeParameter StringCount { get; } = CreateStringCountParm(1, 1000, 16);

    public ShapeParameter LightsPerString { get; } = CreateLightsPerStringParm(1, 9999, 50);

    public ShapeParameter FoldCount { get; } = CreateFoldCountParm(0, 200);

    public ShapeParameter Alternate { get; } = CreateAlternateNodesParm();

    public override string[] StartLocations => StartLocationsMatrix;

    public override int MinLinePoints => CornerCount;

    protected override ShapeParameter[] ParmInfo { get; }

    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(StringCount.Value, LightsPerString.Value);
    }

    /// <summary>
    /// Makes sure there are exactly four corners: missing ones are taken from the default prop
    /// rectangle and extra ones are dropped.
    /// </summary>
    protected void EnsureFourPoints()
    {
        if (FreeformPointsProtected.Count > CornerCount)
        {
            FreeformPointsProtected.RemoveRange(CornerCount, FreeformPointsProtected.Count - CornerCount);
        }

        float left = DefaultLowerLeft.X;
        float bottom = DefaultLowerLeft.Y;
        float right = left + DefaultSize.Width;
        float top = bottom + DefaultSize.Height;
        SKPoint[] corners =
        {
            new(left, top), new(right, top), new(right, bottom), new(left, bottom)
        };
        while (FreeformPointsProtected.Count < CornerCount)
        {
            FreeformPointsProtected.Add(corners[FreeformPointsProtected.Count]);
        }
    }

    /// <summary>
    /// Bilinear mapping of a 0..1 base point into the quad, blending X along the top and bottom
    /// edges and then Y between them. It gives the same point as the horizontal quad's mapping.
    /// </summary>
    protected SKPoint ConvertToScreenVerticalQuad(SKPoint basePt)
    {
        SKPoint bottom = DotNetShared.MathUtils.Interpolate(FreeformPoints[3], FreeformPoints[2], basePt.X);
        SKPoint top = DotNetShared.MathUtils.Interpolate(FreeformPoints[0], FreeformPoints[1], basePt.X);
        return DotNetShared.MathUtils.Interpolate(bottom, top, basePt.Y);
    }
}
