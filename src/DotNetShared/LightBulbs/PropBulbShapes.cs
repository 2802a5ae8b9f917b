namespace ZenriVel.DotNetShared.LightBulbs;

/// <summary>
/// How a prop's bulbs are drawn.
/// </summary>
public enum PropBulbShapes
{
    Circle_LOR,
    Strobe_LOR,
    FloodLight_LOR
}
