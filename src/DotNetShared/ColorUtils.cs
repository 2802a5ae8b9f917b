namespace ZenriVel.DotNetShared;

public static class ColorUtils
{
    /// <summary>The ratio of a regular star's outer radius to its inner one.</summary>
    internal const double StarRadiusRatio = 2.618034;

    public static readonly string[] RGBColorOrderChoices =
    {
        "RGB order", "RBG order", "GRB order", "GBR order", "BRG order", "BGR order"
    };

    /// <summary>
    /// A color by its name ("Red", "WarmWhite" ...) or as "#RRGGBB"; black when unknown.
    /// </summary>
    public static SKColor FromName(string name)
    {
        var field = typeof(SKColors).GetField(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        if (field?.GetValue(null) is SKColor color)
            return color;
        return SKColor.TryParse(name, out color) ? color : SKColors.Black;
    }

    public static uint ToArgb32(SKColor color) => (uint)color;

    public static double InnerStarRadius(float outerRadius) => outerRadius / StarRadiusRatio;

    /// <summary>
    /// The outline of a star centered on (cx, cy) with its first point up: outer and inner points
    /// alternate. A negative innerRadius takes the regular star's.
    /// </summary>
    public static SKPoint[] StarPoints(int points, float outerRadius, float cx, float cy, float innerRadius)
    {
        if (innerRadius < 0)
            innerRadius = (float)InnerStarRadius(outerRadius);
        var result = new SKPoint[points * 2];
        for (var i = 0; i < result.Length; i++)
        {
            var angle = Math.PI * i / points - Math.PI / 2;
            var radius = i % 2 == 0 ? outerRadius : innerRadius;
            result[i] = new SKPoint(cx + (float)(radius * Math.Cos(angle)), cy + (float)(radius * Math.Sin(angle)));
        }

        return result;
    }
}
