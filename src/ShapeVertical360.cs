/*
 * Base for vertical trees laid out around a circle, where each fold of each string is one column
 * at its own angle. InitVertical360 builds the nodes and, through UpdateAngle, sets the angle,
 * tilt and brightness properties before each call to the subclass's AppendScreenCoord, which turns
 * a height fraction into a screen point. Quarters limits the sweep to a fraction of the circle.
 * PaintShapeDiagram draws the same columns as spokes and reads the side and direction from the
 * three-word start location.
 */
using System;
using SkiaSharp;

namespace ZenriVel.Preview;

public abstract class ShapeVertical360 : ShapeMatrix
{
    protected abstract void AppendScreenCoord(PropNodeClass node, float ypct);
    /// <summary>
    /// Ranges 1 to 4 and defaults to 4; the step is scaled by Quarters/4, so fewer quarters
    /// compress all columns into a partial arc.
    /// </summary>
    protected ShapeParameter Quarters { get; } = new(1, 4, 4, _ => "Quarters");
    protected ShapeParameter ForwardTilt { get; } = ShapeBase.CreateTiltForwardParm(0, 90, 4);
    protected ShapeParameter MotionEffectStart { get; } = ShapeBase.CreateMotionEffectStartParm();
    protected ShapeVertical360(PropClass prop) : base(prop)
    {
    }

    public override string[] StartLocations => ShapeBase.StartLocations360;
    protected float StringBrightness { get; set; }
    protected float AngleCosine { get; set; }
    protected float AngleSine { get; set; }
    protected float TiltFactor { get; set; }
    protected bool IsTopToBot { get; set; }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        using SKFont smallTypeface = new(ShapeBase.DiagramTypefaceStandard, 12);
        using SKPaint textBrush = ShapeBase.CreateDiagramTextPaint(smallTypeface);
        using SKPaint linePen = ShapeBase.CreateDiagramLinePaint();
        float xc = wi / 2f;
        float yc = ht / 2f;
        double radius = (Math.Min(wi, ht) - 3f) / 2f * 0.85f;
        if (radius < 5) return;
        int stringCount = StringCount.Value;
        int foldCount = FoldCount.Value + 1;
        int offsetCount = stringCount * foldCount;
        string[] pieces = Prop.StartLocation.Split(' ');
        // Needs exactly three words, side in the second and direction in the third; anything else
        // draws an error.
        if (pieces.Length != 3)
        {
            textBrush.Color = SKColors.Red;
            g.DrawText("Invalid start location", 10, 1, textBrush);
            return;
        }
        if (offsetCount <= 0)
        {
            textBrush.Color = SKColors.Red;
            g.DrawText("No strands defined", 10, 1, textBrush);
            return;
        }
        double radius50Percent = radius * 0.5;
        // 270 minus the horizontal start angle, as a fraction of Radians360.
        double aRadians = Radians360 * (270 - ShapeBase.StartAngleHorizontal(pieces[1])) / 360;
        // E.g. 8 columns with Quarters 2 step by Radians360/16.
        double theta = Radians360 / offsetCount * Quarters.Value / 4;
        if (pieces[2] == "CCW")
        {
            theta = -theta;
        }

        for (int i = 0; i < stringCount; i++)
        {
            float xOffset = (float)(radius * Math.Cos(aRadians));
            float yOffset = (float)(radius * Math.Sin(aRadians));

            g.DrawLine(xc, yc, xc + xOffset, yc + yOffset, linePen);
            string label = (i + 1).ToString();
            float w = textBrush.MeasureText(label);
            g.DrawText(label, xc + xOffset * 1.12f - w / 2, yc + yOffset * 1.12f + smallTypeface.Size * 0.4f, textBrush);
            aRadians += theta;

            // Extra folds are drawn as spokes from half the radius outward.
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

    internal void InitVertical360(bool isLtoR, int degreeOffsetFromBack, PropNodeCollection nodes)
    {
        int stringCount = StringCount.Value;
        if (stringCount < 1)
        {
            return;
        }
        bool isAlt = Alternate.Value == 1;
        TiltFactor = ShapeBase.CalcTiltFactor(ForwardTilt.Value);
        bool isMotionStart = MotionEffectStart.Value == 1;
        int foldCount = FoldCount.Value + 1;
        int offsetCount = StringCount.Value * foldCount;
        // Integer division; lights beyond a multiple of foldCount are not laid out.
        int lightsPerFold = LightsPerString.Value / foldCount;
        int lightsPerString = lightsPerFold * foldCount;
        int channelsPerNode = Prop.ChannelsPerNode;
        int dir = isLtoR ? 1 : -1;
        int quarters = Quarters.Value;
        // Example: 16 columns with Quarters 4 step by Radians360/16; with Quarters 2 the step is
        // Radians360/32.
        double stepRadians = dir * Radians360 / offsetCount * quarters / 4;
        // A full circle uses OffsetRadians360; a partial arc shifts by half a step.
        double stepOffsetRadians = Quarters.Value == 4 ? OffsetRadians360 : stepRadians / 2;
        // Starts half of Radians360 away from degreeOffsetFromBack, against the direction of
        // travel.
        double aRadians = ShapeBase.Degrees2Radians(degreeOffsetFromBack) - dir * Radians360 / 2 + stepOffsetRadians;
        IsTopToBot = Prop.StartLocation.StartsWith("Top");
        if (Prop.IsRgbPixels)
        {
            // Full circle only, integer division: 90 degrees with 16 columns gives column 4;
            // partial arcs start at column 0.
            int frontCell = quarters < 4 ? 0 : degreeOffsetFromBack * offsetCount / 360;
            if (isMotionStart)
            {
                // Moves the start back by a quarter: 16 columns give 12, so frontCell 4 becomes
                // (4+12)%16 = 0.
                int offsetAdj = offsetCount - offsetCount / 4;
                frontCell = (frontCell + offsetAdj) % offsetCount;
            }
            // Counting down from offsetCount+frontCell-1 never goes below frontCell, so the modulo
            // below always lands in 0..offsetCount-1.
            int backStringIndex = isLtoR ? frontCell : offsetCount + frontCell - 1;
            SetBufferSize(offsetCount, lightsPerFold);
            for (int i = 0; i < offsetCount; i++)
            {
                int offsetIndex = i / foldCount;
                int foldIndex = i % foldCount;
                int bufferColumn = backStringIndex % offsetCount;
                // The angle is computed from i rather than accumulated.
                UpdateAngle(aRadians + i * stepRadians);
                for (int z = 0; z < lightsPerFold; z++)
                {
                    // Folds alternate direction; a Top start flips which folds count down from the
                    // top index.
                    int lightIndex = IsTopToBot == (foldIndex % 2 == 0) ? lightsPerFold - z - 1 : z;
                    PropNodeClass newNode = new(offsetIndex, channelsPerNode, bufferColumn, lightIndex);
                    int index = foldIndex * lightsPerFold + z;
                    nodes.SetChannelsAndAdd(newNode, index, Prop.ChannelInfo, lightsPerString, isAlt);
                    float zOffset = (lightIndex + 0.5f) / lightsPerFold; // true if top to bottom
                    AppendScreenCoord(newNode, zOffset);
                }
                backStringIndex += dir;
            }
        }
        else
        {
            SetBufferSize(StringCount.Value, 1);
            // Separate running angle, advanced at each fold end and carried across strings.
            double aRadianCurrent = aRadians;
            UpdateAngle(aRadianCurrent);
            for (int i = 0; i < StringCount.Value; i++)
            {
                int zPos = 0;
                int zDir = 1;
                int stringIndex = isLtoR ? i : StringCount.Value - i - 1;
                PropNodeClass newNode = new(i, channelsPerNode, stringIndex, 0);
                newNode.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(newNode);
                for (int j = 0; j < lightsPerString; j++)
                {
                    float zOffset = (zPos + 0.5f) / lightsPerFold;
                    AppendScreenCoord(newNode, zOffset);
                    zPos += zDir;
                    // zPos bounces at each fold end and the next column's angle takes effect; e.g.
                    // 3 per fold gives 0,1,2,2,1,0.
                    if (zPos < 0 || zPos >= lightsPerFold)
                    {
                        zDir = -zDir;
                        zPos += zDir;
                        aRadianCurrent += stepRadians;
                        UpdateAngle(aRadianCurrent);
                    }
                }
            }
        }
        // Runs once after either branch has added all nodes.
        nodes.SortNodesByBrightness();
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void UpdateAngle(double angle)
    {
        // These values feed AppendScreenCoord in subclasses; brightness depends on the cosine.
        AngleSine = (float)Math.Sin(angle);
        AngleCosine = (float)Math.Cos(angle);
        StringBrightness = ShapeBase.GetBrightnessFromTrigValue(AngleCosine);
    }
}
