namespace ZenriVel.Preview;

/// <summary>
/// One node of a group's buffer: the prop node it shows and where it sits in the group buffer.
/// </summary>
public class GroupNodeClass : IPropOrGroupNode
{
    public GroupNodeClass(PropClass prop, PropNodeClass propNode)
    {
        Prop = prop;
        PropNode = propNode;
    }

    public GroupNodeClass(PropClass prop, PropNodeClass propNode, int x, int y)
        : this(prop, propNode)
    {
        BufferPoints.Add(new SKPointI(x, y));
    }

    public PropClass Prop { get; }

    public PropNodeClass PropNode { get; }

    public List<SKPointI> BufferPoints { get; } = new();

    public int BufferX => BufferPoints.Count > 0 ? BufferPoints[0].X : 0;

    public int BufferY => BufferPoints.Count > 0 ? BufferPoints[0].Y : 0;

    public List<PropNodeClass.ScreenPoint> ScreenCoords => PropNode.ScreenCoords;
}
