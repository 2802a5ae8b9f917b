/*
 * Builds a tree whose strings fan out over a user-chosen arc, set by a start angle and a coverage
 * in degrees in either direction, and draws a matching top-view diagram. InitShape and
 * PaintShapeDiagram derive the start angle and step in the same way, so the diagram spokes line up
 * with the laid-out strings. UpdateAngle caches trigonometric values and brightness in properties
 * that AppendScreenCoord reads, so it must run before the points of each column or fold are
 * appended. RGB pixels get one node per light in a column buffer; other types get one node per
 * string carrying all its points.
 */
using System;
using SkiaSharp;

namespace ZenriVel.Preview;

public class ShapeTree_custom_angle : ShapeMatrix
{
    protected ShapeParameter TruncateCone { get; } = new(0, 50, 0, _ => "Truncate cone %");
    protected ShapeParameter StartAngle { get; } = new(0, 359, 0, _ => "Start angle (degrees, 0=back)");
    protected ShapeParameter Coverage { get; } = new(45, 360, 360, _ => "Coverage (degrees)");
    /// <summary>
    /// 0 selects CCW; any other value selects CW.
    /// </summary>
    protected ShapeParameter Direction { get; } = new(0, 1, 0, _ => "0=CCW, 1=CW");
    protected ShapeParameter ForwardTilt { get; } = ShapeBase.CreateTiltForwardParm(0, 90, 4);
    protected override ShapeParameter[] ParmInfo { get; }
    protected float StringBrightness { get; set; }
    protected float AngleCosine { get; set; }
    protected float AngleSine { get; set; }
    protected float TiltFactor { get; set; }
    protected bool IsTopToBot { get; set; }

    /// <summary>
    /// Set at the start of InitShape and read by AppendScreenCoord.
    /// </summary>
    private float coneTruncate;
    protected bool IsCCW => Direction.Value == 0;

    public ShapeTree_custom_angle(PropClass prop) : base(prop)
    {
        ParmInfo = [StringCount, LightsPerString, FoldCount, Coverage, StartAngle, Direction, TruncateCone, ForwardTilt, Alternate];
    }

    public override string[] StartLocations => ShapeBase.StartLocationsBottomTop;
    public override SKSize DefaultSize => new(0.5f, 1);

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        coneTruncate = ShapeBase.ConeTruncate(TruncateCone.Value);
        int stringCount = StringCount.Value;
        // No strings: nothing is added.
        if (stringCount < 1)
        {
            return;
        }
        bool isAlt = Alternate.Value == 1;
        int channelsPerNode = Prop.ChannelsPerNode;
        TiltFactor = ShapeBase.CalcTiltFactor(ForwardTilt.Value);
        int foldCount = FoldCount.Value + 1;
        // One buffer column per fold of every string.
        int totalNodesPerString = StringCount.Value * foldCount;
        // Integer division drops the remainder; e.g. 51 lights with one extra fold give 25 per
        // fold and 50 used.
        int lightsPerFold = LightsPerString.Value / foldCount;
        int lightsPerString = lightsPerFold * foldCount;
        double aRadians = ShapeBase.Degrees2Radians(StartAngle.Value);
        // Degrees per column; e.g. 360 over 8 columns gives 45.
        double theta = ShapeBase.Degrees2Radians(Coverage.Value / (double)totalNodesPerString);
        // CCW mirrors both the start angle and the step.
        if (IsCCW)
        {
            aRadians = -aRadians;
            theta = -theta;
        }
        aRadians += 1.5 * Math.PI; // start in the back
        IsTopToBot = Prop.StartLocation.StartsWith("Top");
        if (Prop.IsRgbPixels)
        {
            int dir = IsCCW ? 1 : -1;
            // CW fills columns from the last one down, so nodeIndex stays within 0..total-1.
            int nodeIndex = IsCCW ? 0 : totalNodesPerString - 1;
            SetBufferSize(totalNodesPerString, lightsPerFold);
            for (int i = 0; i < totalNodesPerString; i++)
            {
                int offsetIndex = i / foldCount;
                int foldIndex = i % foldCount;
                int bufferColumn = nodeIndex % totalNodesPerString;
                UpdateAngle(aRadians);
                for (int z = 0; z < lightsPerFold; z++)
                {
                    // Folds alternate direction; a Top start flips which folds count down from the
                    // top index.
                    int lightIndex = IsTopToBot == (foldIndex % 2 == 0) ? lightsPerFold - z - 1 : z;
                    PropNodeClass newNode = new(offsetIndex, channelsPerNode, bufferColumn, lightIndex);
                    // Position along the whole string, passed to SetChannelsAndAdd with
                    // lightsPerString and the Alternate flag.
                    int index = foldIndex * lightsPerFold + z;
                    nodes.SetChannelsAndAdd(newNode, index, Prop.ChannelInfo, lightsPerString, isAlt);
                    float zOffset = (lightIndex + 0.5f) / lightsPerFold; // true if top to bottom
                    AppendScreenCoord(newNode, zOffset);
                }
                nodeIndex += dir;
                aRadians += theta;
            }
        }
        else
        {
            SetBufferSize(StringCount.Value, 1);
            // The angle is computed once here and then only advanced at fold ends, carrying on
            // from string to string.
            UpdateAngle(aRadians);
            for (int i = 0; i < StringCount.Value; i++)
            {
                int zPos = 0;
                int dir = 1;
                int stringIndex = IsCCW ? i : StringCount.Value - i - 1;
                PropNodeClass newNode = new(i, channelsPerNode, stringIndex, 0);
                newNode.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(newNode);
                for (int j = 0; j < lightsPerString; j++)
                {
                    float zOffset = (zPos + 0.5f) / lightsPerFold;
                    AppendScreenCoord(newNode, zOffset);
                    zPos += dir;
                    // Bounces at a fold end: e.g. 3 lights per fold and two folds give zPos
                    // 0,1,2,2,1,0. Each bounce steps the angle, so strings*folds steps are taken,
                    // matching the divisor of theta.
                    if (zPos < 0 || zPos >= lightsPerFold)
                    {
                        dir = -dir;
                        zPos += dir;
                        aRadians += theta;
                        UpdateAngle(aRadians);
                    }
                }
            }
        }
        // Runs once after either branch has added all nodes.
        nodes.SortNodesByBrightness();
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        using SKFont smallTypeface = new(ShapeBase.DiagramTypefaceStandard, 12);
        using SKPaint textBrush = ShapeBase.CreateDiagramTextPaint(smallTypeface);
        using SKPaint linePen = ShapeBase.CreateDiagramLinePaint();
        float xc = wi / 2f;
        float yc = ht / 2f;
        // Keeping 85% of the half-size leaves room for labels at 1.12 times the radius.
        double radius = (Math.Min(wi, ht) - 3f) / 2f * 0.85f;
        if (radius < 5) return;
        int stringCount = StringCount.Value;
        int foldCount = FoldCount.Value + 1;
        int offsetCount = stringCount * foldCount;
        // Shows an error instead of reaching the division by offsetCount below.
        if (offsetCount <= 0)
        {
            textBrush.Color = SKColors.Red;
            g.DrawText("No strands defined", 10, 1, textBrush);
            return;
        }
        double radius50Percent = radius * 0.5;
        double aRadians = ShapeBase.Degrees2Radians(StartAngle.Value);
        double theta = ShapeBase.Degrees2Radians(Coverage.Value / (double)offsetCount);
        if (IsCCW)
        {
            aRadians = -aRadians;
            theta = -theta;
        }
        aRadians += 1.5 * Math.PI; // start in the back
        for (int i = 0; i < stringCount; i++)
        {
            float xOffset = (float)(radius * Math.Cos(aRadians));
            float yOffset = (float)(radius * Math.Sin(aRadians));

            // Full-length spoke for the string's first fold, with its number just past the tip,
            // centred by the measured text width.
            g.DrawLine(xc, yc, xc + xOffset, yc + yOffset, linePen);
            string label = (i + 1).ToString();
            float w = textBrush.MeasureText(label);
            g.DrawText(label, xc + xOffset * 1.12f - w / 2, yc + yOffset * 1.12f + smallTypeface.Size * 0.4f, textBrush);
            aRadians += theta;

            // The remaining folds get shorter spokes from half the radius outward, unnumbered.
            for (int j = 1; j < foldCount; j++)
            {
                double x1 = xc + radius * Math.Cos(aRadians);
                double y1 = yc + radius * Math.Sin(aRadians);
                double x2 = xc + radius50Percent * Math.Cos(aRadians);
                double y2 = yc + radius50Percent * Math.Sin(aRadians);

                g.DrawLine((float)x2, (float)y2, (float)x1, (float)y1, linePen);
                aRadians += theta;
            }
        }
        g.DrawText("Rear", 10, 11, textBrush);
        g.DrawText("Front", 10, ht - 5, textBrush);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void UpdateAngle(double angle)
    {
        // AngleCosine holds the sine and AngleSine the cosine of the angle; at the initial 1.5π
        // with StartAngle 0 these are -1 and 0, so the first string sits at the horizontal centre.
        AngleCosine = (float)Math.Sin(angle);
        AngleSine = (float)Math.Cos(angle);
        StringBrightness = ShapeBase.GetBrightnessFromTrigValue(AngleCosine);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void AppendScreenCoord(PropNodeClass node, float ypct)
    {
        // The distance from the axis falls from 0.5 at the base as ypct, scaled by coneTruncate,
        // grows.
        ypct *= coneTruncate;
        float dist = (1 - ypct) * 0.5f;
        float topAndOverCosine = dist * AngleCosine;
        float topAndOverSine = dist * AngleSine;
        node.AppendScreenCoord(topAndOverSine, ypct - 0.5f - topAndOverCosine * TiltFactor, StringBrightness);
    }
}
