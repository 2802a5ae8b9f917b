namespace ZenriVel.DotNetShared;

public static class MathUtils
{
    public static float Interpolate(float a, float b, float t) => a + (b - a) * t;

    public static SKPoint Interpolate(SKPoint a, SKPoint b, float t) =>
        new(Interpolate(a.X, b.X, t), Interpolate(a.Y, b.Y, t));
}
