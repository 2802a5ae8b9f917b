/*
 * Lays out a tree where each string runs up one side of the cone, across and down the opposite
 * side, with optional extra folds, and draws a matching top-view diagram. UpdateNodesPerString
 * sizes each string from the same leg, fold and string parameters that InitShape walks, so the two
 * counts must agree. InitShape first normalizes Prop.StartLocation. For RGB pixels it then builds
 * one node per light in a column buffer; for other pixel types it builds one node per string that
 * holds every screen point of that string. PaintShapeDiagram steps through the same number of
 * diameters to draw each fold as a line across the circle.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace ZenriVel.Preview;

public class ShapeTree_360_up_and_over : ShapeWithOffset
{
    /// <summary>
    /// Relative width, used for both the initial ScaleX and DefaultSize so they match.
    /// </summary>
    private const float DefaultWidth = 0.5f;

    /// <summary>
    /// Lights on one leg; every fold contributes two legs, one placed upward and one downward.
    /// </summary>
    private readonly ShapeParameter lightsPerLeg = new(1, 1000, 50, shape => $"{shape.NumberLabel}{shape.NodeLabel} per leg");
    private readonly ShapeParameter truncateCone = new(0, 50, 0, _ => "Truncate cone %");
    private readonly ShapeParameter forwardTilt = ShapeBase.CreateTiltForwardParm(0, 90, 4);
    private readonly ShapeParameter foldCount = ShapeBase.CreateFoldCountParm(0, 200, 0);
    /// <summary>
    /// Parameter order as presented; it is built in the constructor because StringCount is only
    /// created there.
    /// </summary>
    private readonly ShapeParameter[] parmInfo;

    public ShapeTree_360_up_and_over(PropClass prop) : base(prop)
    {
        ScaleX = DefaultWidth;
        StringCount = ShapeBase.CreateStringCountParm(1, 300, 8);
        parmInfo = [StringCount, lightsPerLeg, truncateCone, forwardTilt, foldCount];
    }
    public override string[] StartLocations => ShapeBase.StartLocations360Bottom;
    public override SKSize DefaultSize => new(DefaultWidth, 1);
    public ShapeParameter StringCount { get; }
    protected override ShapeParameter[] ParmInfo => parmInfo;

    internal override void UpdateNodesPerString()
    {
        // Example: 50 per leg and 1 fold give 50*2*2 = 200, which equals the final stringIndex
        // InitShape reaches for one string.
        int n = lightsPerLeg.Value * 2 * (foldCount.Value + 1);
        UpdateNodesPerString(StringCount.Value, n);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        float xc = wi / 2f;
        float yc = ht / 2f;
        // Leaves a 3-pixel margin and 85% of the half-size so labels at 1.1 times the radius stay
        // visible; e.g. a 200x100 canvas gives (100-3)/2*0.85 ≈ 41.2.
        float radius = (Math.Min(wi, ht) - 3) / 2f * 0.85f;
        // Too small to draw anything legible.
        if (radius <= 3)
        {
            return;
        }

        int stringCount = StringCount.Value;
        int foldCount = this.foldCount.Value;
        // Each fold is one diameter, so the diagram steps over stringCount*(folds+1) diameters.
        int offsetCount = stringCount * (foldCount + 1);
        bool isRGB = Prop.IsRgbPixels;

        // A half-turn is split across all diameters, and since each diameter has two ends the
        // whole circle is covered; e.g. 8 strings and no folds step 22.5 degrees.
        double theta = -Math.PI / offsetCount;
        string startLocation = Prop.StartLocation;
        double aRadians = ShapeBase.Degrees2Radians(ShapeBase.GetAngleOffset360(startLocation) - 90);
        // CCW start locations reverse the stepping direction.
        if (startLocation.EndsWith("CCW"))
        {
            theta = -theta;
        }

        using SKFont smallTypeface = new(ShapeBase.DiagramTypefaceStandard, 12);
        using SKPaint textBrush = ShapeBase.CreateDiagramTextPaint(smallTypeface);
        using SKPaint linePen = ShapeBase.CreateDiagramLinePaint();
        using SKPaint linePaint = new() { Color = ShapeBase.DiagramLineColor, StrokeWidth = 0, Style = SKPaintStyle.Fill, IsAntialias = true };
        for (int i = 0; i < stringCount; i++)
        {
            float prevOffsetX = 0;
            float prevOffsetY = 0;
            string label = (i + 1).ToString();

            // starting in the back
            for (int j = 0; j <= foldCount; j++)
            {
                float offsetX = radius * (float)Math.Cos(aRadians);
                float offsetY = -radius * (float)Math.Sin(aRadians);

                // Full diameter for this fold; both of its ends belong to the same string.
                g.DrawLine(xc + offsetX, yc + offsetY, xc - offsetX, yc - offsetY, linePen);
                if (j > 0)
                {
                    // Odd folds link on the plus end and even folds on the minus end, so
                    // consecutive diameters form a zigzag.
                    int dir = j % 2 == 1 ? 1 : -1;
                    g.DrawLine(xc + dir * prevOffsetX, yc + dir * prevOffsetY, xc + dir * offsetX, yc + dir * offsetY, linePen);
                }
                else if (isRGB)
                {
                    // On the first fold of RGB strings a small triangle at the minus end, tip
                    // toward the centre, marks where the string starts.
                    float x = xc - offsetX;
                    float y = yc - offsetY;
                    float offsetX1 = offsetX * 0.04f;
                    float offsetY1 = offsetY * 0.04f;
                    using SKPath path = new();
                    path.MoveTo(x + offsetX1 * 3, y + offsetY1 * 3);
                    path.LineTo(x + offsetY1, y - offsetX1);
                    path.LineTo(x - offsetY1, y + offsetX1);
                    path.Close();

                    g.DrawPath(path, linePaint);
                }

                // Numbers both ends at 1.1 times the radius, nudged by -4 and +3 pixels to sit
                // near the line end.
                g.DrawText(label, xc - 4 + offsetX * 1.1f, yc + 3 + offsetY * 1.1f, textBrush);
                g.DrawText(label, xc - 4 - offsetX * 1.1f, yc + 3 - offsetY * 1.1f, textBrush);
                prevOffsetX = offsetX;
                prevOffsetY = offsetY;
                // Each fold moves to the next diameter, also across strings.
                aRadians += theta;
            }
        }
        g.DrawText("Rear", 10, 11, textBrush);
        g.DrawText("Front", 10, ht - 5, textBrush);
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        // Empty, Left and Right values become full three-part names before anything below reads
        // StartLocation.
        if (string.IsNullOrWhiteSpace(Prop.StartLocation) || Prop.StartLocation == "Left")
        {
            Prop.StartLocation = "Bottom Left CCW";
        }
        else if (Prop.StartLocation == "Right")
        {
            Prop.StartLocation = "Bottom Right CW";
        }

        int stringCount = StringCount.Value;
        int lightsPerString = this.lightsPerLeg.Value;
        // Nothing to lay out; nodes is left untouched.
        if (stringCount < 1 || lightsPerString < 1)
        {
            return;
        }

        int channelsPerNode = Prop.ChannelsPerNode;
        float coneTruncate = ShapeBase.ConeTruncate(truncateCone.Value);
        float tiltFactor = ShapeBase.CalcTiltFactor(forwardTilt.Value);
        // Height step per light, so one leg spans coneTruncate of the height.
        float fStep = coneTruncate / lightsPerString;
        int foldCount = this.foldCount.Value + 1;
        int offsetCount = stringCount * foldCount;
        // Two buffer columns per diameter, one for each leg.
        int nodesPerString = offsetCount * 2;
        string startLocation = Prop.StartLocation;
        int angleOffset = ShapeBase.GetAngleOffset360(startLocation);
        // start in the back
        double aRadians = OffsetRadians360 + ShapeBase.Degrees2Radians(angleOffset - 180);

        // A half-turn spread over all diameters; each diameter covers both sides, so offsetCount
        // steps sweep the whole circle.
        double thetaRadians = -Math.PI / offsetCount;
        bool isCCW = startLocation.EndsWith("CCW");
        if (isCCW)
        {
            thetaRadians = -thetaRadians;
        }

        if (Prop.IsRgbPixels)
        {
            // Integer division; e.g. 90 degrees with 16 columns gives column 4.
            int frontCell = angleOffset * nodesPerString / 360; // might not be zero
            SetBufferSize(nodesPerString, lightsPerString);
            int stringIndex = 0;
            for (int i = 0; i < offsetCount; i++)
            {
                // offsetIndex is the string; stringIndex counts lights along that string across
                // both legs and every fold, restarting at its first fold, and selects each node's
                // channels.
                int offsetIndex = i / foldCount;
                int foldingIndex = i % foldCount;
                if (foldingIndex == 0)
                {
                    stringIndex = 0;
                }
                float angleSine = (float)Math.Sin(aRadians);
                float angleCosine = (float)Math.Cos(aRadians);
                // Dividing the cosine by 3 keeps brightness between about 1/3 and 1 around the
                // 0.66666 midpoint.
                float brightnessOffset = angleCosine / 3;
                // Odd folds start on the opposite side, so their first leg begins next to where
                // the previous fold's second leg ended.
                float stringOffset = foldingIndex % 2 == 1 ? -0.5f : 0.5f;
                // CW counts columns down from the last one; e.g. 16 columns, frontCell 0, CW: i=0
                // gives 15, and its second leg gives (15+8)%16 = 7.
                int bufferColumn = isCCW ? frontCell + i : nodesPerString - 1 + frontCell - i;
                if (foldingIndex % 2 == 1)
                {
                    // Odd folds move to the opposite half of the buffer, matching the side flip of
                    // stringOffset.
                    bufferColumn += offsetCount;
                    brightnessOffset = -brightnessOffset; // 1 and 3
                }
                bufferColumn %= nodesPerString;
                float brightness = 0.66666f + brightnessOffset;
                for (int z = 0; z < lightsPerString; z++)
                {
                    int lightIndex = z;
                    // Height rises with z while the horizontal distance (1 - zOffset)*0.5 shrinks
                    // toward the axis.
                    float zOffset = (lightIndex + 0.5f) * fStep;
                    float stringLength = (1 - zOffset) * stringOffset;
                    float xOffset = stringLength * angleCosine;
                    float yOffset = stringLength * angleSine;
                    PropNodeClass newNode = new(offsetIndex, channelsPerNode, bufferColumn, lightIndex);
                    newNode.SetNodeChannels(stringIndex, Prop.ChannelInfo);
                    nodes.AddNode(newNode);
                    // Screen x comes from the sine part; y is the height shifted by minus xOffset
                    // times tiltFactor.
                    newNode.AppendScreenCoord(yOffset, zOffset - 0.5f - xOffset * tiltFactor, brightness);
                    stringIndex++;
                }
                // start at the other end
                stringOffset = -stringOffset;
                // Second leg: opposite side, opposite buffer half and mirrored brightness;
                // lightIndex counts down, so this leg runs from the top back to the base.
                bufferColumn = (bufferColumn + offsetCount) % nodesPerString;
                brightness = 0.66666f - brightnessOffset;
                for (int z = 0; z < lightsPerString; z++)
                {
                    int lightIndex = lightsPerString - z - 1;
                    float zOffset = (lightIndex + 0.5f) * fStep;
                    float stringLength = (1 - zOffset) * stringOffset;
                    float xOffset = stringLength * angleCosine;
                    float yOffset = stringLength * angleSine;
                    PropNodeClass newNode = new(offsetIndex, channelsPerNode, bufferColumn, lightIndex);
                    newNode.SetNodeChannels(stringIndex, Prop.ChannelInfo);
                    nodes.AddNode(newNode);
                    newNode.AppendScreenCoord(yOffset, zOffset - 0.5f - xOffset * tiltFactor, brightness);
                    stringIndex++;
                }
                aRadians += thetaRadians;
            }
        }
        else
        {
            // One column and one node per string; every light of the string becomes a screen point
            // of that single node.
            SetBufferSize(StringCount.Value, 1);
            for (int i = 0; i < stringCount; i++)
            {
                // CW strings fill columns from the right.
                int stringIndex = isCCW ? i : stringCount - i - 1;
                PropNodeClass newNode = new(i, channelsPerNode, stringIndex, 0);
                newNode.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(newNode);
                // aRadians is not reset between strings, so folds of successive strings keep
                // stepping around the circle.
                for (int j = 0; j < foldCount; j++)
                {
                    int pos = 0;
                    int dir = 1;
                    float angleSine = (float)Math.Sin(aRadians);
                    float angleCosine = (float)Math.Cos(aRadians);
                    float brightnessOffset = angleCosine / 3;
                    float brightness = 0.666f + brightnessOffset;
                    float brightness2 = 0.666f - brightnessOffset;
                    // Points of the opposite leg are mirrored in x and tilt and get the opposite
                    // brightness; they are collected and appended after the front leg.
                    List<PropNodeClass.ScreenPoint> backCoords = new();
                    // pos climbs from 0 to lightsPerString-1 within the fold.
                    for (int k = 0; k < lightsPerString; k++)
                    {
                        float zOffset = (pos + 0.5f) * fStep;
                        float radius = (1 - zOffset) * 0.5f;
                        float xOffset = radius * angleCosine;
                        float yOffset = radius * angleSine;
                        newNode.AppendScreenCoord(yOffset, zOffset - 0.5f - xOffset * tiltFactor, brightness);
                        backCoords.Add(new PropNodeClass.ScreenPoint(-yOffset, zOffset - 0.5f + xOffset * tiltFactor, brightness2));
                        pos += dir;
                        if (pos < 0 || pos >= lightsPerString)
                        {
                            dir = -dir;
                            pos += dir;
                        }
                    }
                    newNode.AppendScreenCoord(backCoords);
                    aRadians += thetaRadians;
                }
                // Reorders this node's points by brightness once all folds are added.
                newNode.SortScreenCoordByBrightness();
            }
        }
        // Must run after every node has been added in either branch.
        nodes.SortNodesByBrightness();
    }
}
