/*
 * Wedge tree over a full or partial circle that reuses ShapeVertical360 for node layout and
 * diagram, supplies the cone-shaped screen mapping, and converts two-word start locations read
 * from XML into three-part ones.
 */
using System;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

public class ShapeTree_360_wedges : ShapeVertical360
{
    protected ShapeParameter TruncateCone { get; } = new(0, 50, 0, _ => "Truncate cone %");
    protected override ShapeBase.ShapeParameter[] ParmInfo { get; }

    private float coneTruncate;

    public ShapeTree_360_wedges(PropClass prop) : base(prop)
    {
        // Parameter order as presented; StringCount, LightsPerString, FoldCount and Alternate are
        // not declared here and are inherited.
        ParmInfo = [StringCount, LightsPerString, FoldCount, TruncateCone, ForwardTilt, MotionEffectStart, Quarters, Alternate];
    }

    public override SKSize DefaultSize => new(0.5f, 1);

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        // Must be set before InitVertical360, which calls AppendScreenCoord for every point and
        // reads coneTruncate there.
        coneTruncate = ShapeBase.ConeTruncate(TruncateCone.Value);
        string startLocation = Prop.StartLocation;
        InitVertical360(startLocation.EndsWith("CCW"), ShapeBase.GetAngleOffset360(startLocation), nodes);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected override void AppendScreenCoord(PropNodeClass node, float ypct)
    {
        ypct *= coneTruncate;
        // Distance from the axis shrinks linearly with height; e.g. a scaled ypct of 0.2 gives
        // 0.4.
        float dist = (1 - ypct) * 0.5f;
        float topAndOverCosine = dist * AngleCosine;
        float topAndOverSine = dist * AngleSine;
        node.AppendScreenCoord(topAndOverSine, ypct - 0.5f - topAndOverCosine * TiltFactor, StringBrightness);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected override void ReadXmlAttributes(XmlReader reader)
    {
        base.ReadXmlAttributes(reader);
        // Left becomes CCW and Right becomes CW; other values are kept, which gives the three
        // words PaintShapeDiagram requires.
        switch (Prop.StartLocation)
        {
            case "Bottom Left":
                Prop.StartLocation = "Bottom Back CCW";
                break;
            case "Bottom Right":
                Prop.StartLocation = "Bottom Back CW";
                break;
            case "Top Left":
                Prop.StartLocation = "Top Back CCW";
                break;
            case "Top Right":
                Prop.StartLocation = "Top Back CW";
                break;
        }
    }
}
