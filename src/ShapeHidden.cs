using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// A prop that has channels but no lights on screen: its nodes get buffer points and channels and
/// no screen coordinates, so it draws nothing and counts no bulbs.
/// </summary>
public class ShapeHidden : ShapeBase
{
    /// <summary>
    /// Index 0 is the number of strings and index 1 the nodes on each string.
    /// </summary>
    private readonly ShapeParameter[] parmInfo =
    {
        CreateStringCountParm(1, 1000, 1),
        CreateLightsPerStringParm(1, 9999, 1)
    };

    public ShapeHidden(PropClass prop) : base(prop)
    {
    }

    public override string[] StartLocations => StartLocationsNA;

    protected override ShapeParameter[] ParmInfo => parmInfo;

    internal override void InitShape(PropNodeCollection nodes)
    {
        int stringCount = ParmInfo[0].Value;
        int nodesPerString = ParmInfo[1].Value;
        nodes.CreateNodes(stringCount, nodesPerString, Prop.ChannelsPerNode, Prop.IsRgbPixels, Prop.ChannelInfo);

        // One buffer row per string; pixels take one column each, other strings are one node.
        int width = Prop.IsRgbPixels ? nodesPerString : 1;
        SetBufferSize(width, stringCount);
        for (int i = 0; i < nodes.Nodes.Count; i++)
        {
            nodes.Nodes[i].UpdateBufferPoint(i % width, i / width);
        }
    }

    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(ParmInfo[0].Value, ParmInfo[1].Value);
    }

    public override void PaintShapeDiagram(SKCanvas g, int width, int height)
    {
        using var font = new SKFont(DiagramTypefaceStandard, size: 16);
        using var paint = CreateDiagramTextPaint(font);
        g.DrawText("Hidden", width / 2f, height / 2f + font.Size / 3, SKTextAlign.Center, font, paint);
    }

    /// <summary>
    /// Nothing is on screen, so moving, rotating and scaling change nothing.
    /// </summary>
    public override void MoveBy(float dx, float dy)
    {
    }

    public override void RotateBy(double centerX, double centerY, double deltaRadians)
    {
    }

    public override void ScaleBy(double centerX, double centerY, double ratioX, double ratioY)
    {
    }

    protected override SKPoint ConvertBaseToScreen(SKPoint basePt) => basePt;

    /// <summary>
    /// The parameters are saved by the prop; the shape has nothing else to store.
    /// </summary>
    protected override void ReadXmlAttributes(XmlReader reader)
    {
    }

    protected override void WriteXmlAttributes(XmlWriter writer)
    {
    }
}
