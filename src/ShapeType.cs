namespace ZenriVel.Preview;

/// <summary>
/// Shape names that the code names directly.
/// </summary>
public enum ShapeType
{
    Advanced
}
