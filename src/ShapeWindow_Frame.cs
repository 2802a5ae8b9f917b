using System;
using System.Reflection;
using SkiaSharp;
using static JalroNia.Shared.Literals;

namespace ZenriVel.Preview;

/// <summary>
/// A window frame outline: a top leg, two equal sides and a bottom leg, with one string running
/// around it.
/// </summary>
public class ShapeWindow_Frame : ShapeWithOffset
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private readonly ShapeParameter[] parmInfo =
    [
        new(0, 300, 10, shape => shape.NumberLabel + shape.NodeLabel + " Top"),
        new(2, 300, 20, shape => shape.NumberLabel + shape.NodeLabel + " Left/Right"),
        new(0, 300, 10, shape => shape.NumberLabel + shape.NodeLabel + " Bottom")
    ];

    /// <summary>
    /// Offered only for RGB props; other string types get the n/a list.
    /// </summary>
    private readonly string[] startLocations =
    [
        StartLocationBottomLeftCw, StartLocationBottomLeftCcw, StartLocationBottomRightCw,
        StartLocationBottomRightCcw, StartLocationTopLeftCw, StartLocationTopLeftCcw, StartLocationTopRightCw,
        StartLocationTopRightCcw
    ];

    public ShapeWindow_Frame(PropClass prop) : base(prop)
    {
    }

    public override string[] StartLocations => Prop.StringType == PropStringType.RGB ? startLocations : StartLocationsNA;

    protected override ShapeParameter[] ParmInfo => parmInfo;

    /// <summary>
    /// Top + both sides + bottom, e.g. 10 + 2·20 + 10 = 60 lights.
    /// </summary>
    private int NumLights => ParmInfo[0].Value + 2 * ParmInfo[1].Value + ParmInfo[2].Value;

    internal override void UpdateNodesPerString()
    {
        UpdateNodesPerString(1, NumLights);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override string CheckForErrors()
    {
        var startLocation = Prop.StartLocation;
        var top = ParmInfo[0].Value;
        var bottom = ParmInfo[2].Value;

        var error = base.CheckForErrors();
        // The start has to be on the end with the shorter leg; equal legs allow either end. n/a
        // skips this check.
        if (string.IsNullOrEmpty(error) && startLocation != "n/a")
            if (!(top >= bottom && startLocation.StartsWith(StartLocationBottom) ||
                  bottom >= top && startLocation.StartsWith(StartLocationTop)))
                error = "If the" +
                        " top and bottom values are not equal, then the start location must be on the end with the" +
                        " shorter leg.";

        return error;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
    {
        using var font = new SKFont(DiagramTypefaceStandard);
        using var textPaint = CreateDiagramTextPaint(font);
        using var linePaint = CreateDiagramLinePaint();

        // since it's not upright, we don't care if the strings are short.
        var topLength = ParmInfo[0].Value;
        // At least 2 rows, so the spacing math never divides by zero or 1 for a tiny side count.
        var stringsPerSide = Math.Max(2, ParmInfo[1].Value);
        var bottomLength = ParmInfo[2].Value;
        var longestSide = Math.Max(topLength, bottomLength);

        // One pixel is held back so the top and bottom strokes are not clipped.
        var hSpacer = ht - 1F; // total height available, less room for the N/S lines
        var vSpacer = hSpacer / stringsPerSide; // vertical spacing between adjacent strings
        var shorterFrameW = vSpacer * longestSide; // final width of the short side of the frame

        float leftSideX;
        float rightSideX; // where to draw the verticals (on E and W)
        float topY;
        float bottomY; // top and bottom of the verticals

        // Height is the first guess; if the frame comes out wider than the canvas it is scaled by
        // width and centered vertically.
        if (shorterFrameW > wi - 1) // width is too big to fit on the screen; scale based on width
        {
            shorterFrameW = wi - 1; // the smaller side width start at 0
            vSpacer = shorterFrameW / longestSide;
            hSpacer = vSpacer * stringsPerSide;
            leftSideX = 1;
            rightSideX = wi - 1;
            topY = (ht - hSpacer) / 2;
            bottomY = topY + hSpacer;
        }
        else // based on height
        {
            topY = 1;
            bottomY = ht - 1;
            leftSideX = (wi - shorterFrameW) / 2;
            rightSideX = leftSideX + shorterFrameW; // top and bottom of the W and E lines
        }

        g.DrawLine(leftSideX, topY, leftSideX, bottomY, linePaint);
        g.DrawLine(rightSideX, topY, rightSideX, bottomY, linePaint);

        // where each number is drawn
        var differenceBetweenSides = (bottomLength - topLength) * vSpacer;
        var startX = leftSideX + 5;
        var topX = rightSideX - 15;
        var startTopY = topY + font.Size + 2;
        var endY = bottomY - 10;
        var endBottomY = startTopY + 4;
        var endTopY = endY - font.Size - 2;
        var digitWidth = textPaint.MeasureText("1");
        // Centers the 8-pixel arrow under or over the digit "1", e.g. a 6-pixel digit gives a
        // 1-pixel margin.
        var halfDigitMargin = (8 - digitWidth) / 2;
        using var path = new SKPath(); // used for the arrow symbol

        switch (Prop.StartLocation)
        {
            case StartLocationTopLeftCw:
                g.DrawLine(leftSideX + differenceBetweenSides, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", startX, startTopY, textPaint);
                path.MoveTo(startX + digitWidth + 5, startTopY);
                path.LineTo(startX + digitWidth + 5 + 8, startTopY - 4);
                path.LineTo(startX + digitWidth + 5, startTopY - 8);
                path.Close();
                break;
            case StartLocationTopLeftCcw:
                g.DrawLine(leftSideX + differenceBetweenSides, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", startX + halfDigitMargin, startTopY, textPaint);
                path.MoveTo(startX, endBottomY);
                path.LineTo(startX + 8, endBottomY);
                path.LineTo(startX + 4, endBottomY + 8);
                path.Close();
                break;
            case StartLocationTopRightCw:
                g.DrawLine(leftSideX, topY, rightSideX - differenceBetweenSides, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", topX + halfDigitMargin, startTopY, textPaint);
                path.MoveTo(topX, endBottomY);
                path.LineTo(topX + 8, endBottomY);
                path.LineTo(topX + 4, endBottomY + 8);
                path.Close();
                break;
            case StartLocationTopRightCcw:
                g.DrawLine(leftSideX, topY, rightSideX - differenceBetweenSides, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", topX, startTopY, textPaint);
                path.MoveTo(topX - 5, startTopY);
                path.LineTo(topX - 5 - 8, startTopY - 4);
                path.LineTo(topX - 5, startTopY - 8);
                path.Close();
                break;
            case StartLocationBottomLeftCw: // 1
                g.DrawLine(leftSideX, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX - differenceBetweenSides, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", startX + halfDigitMargin, endY, textPaint);
                path.MoveTo(startX, endTopY);
                path.LineTo(startX + 8, endTopY);
                path.LineTo(startX + 4, endTopY - 8);
                path.Close();
                break;
            case StartLocationBottomLeftCcw:
                g.DrawLine(leftSideX, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX - differenceBetweenSides, bottomY, rightSideX, bottomY, linePaint);
                g.DrawText("1", startX, endY, textPaint);
                path.MoveTo(startX + digitWidth + 5, endY);
                path.LineTo(startX + digitWidth + 5 + 8, endY - 4);
                path.LineTo(startX + digitWidth + 5, endY - 8);
                path.Close();
                break;
            case StartLocationBottomRightCw:
                g.DrawLine(leftSideX, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX + differenceBetweenSides, bottomY, linePaint);
                g.DrawText("1", topX, endY, textPaint);
                path.MoveTo(topX - 5, endY);
                path.LineTo(topX - 5 - 8, endY - 4);
                path.LineTo(topX - 5, endY - 8);
                path.Close();
                break;
            case StartLocationBottomRightCcw:
                g.DrawLine(leftSideX, topY, rightSideX, topY, linePaint);
                g.DrawLine(leftSideX, bottomY, rightSideX + differenceBetweenSides, bottomY, linePaint);
                g.DrawText("1", topX + halfDigitMargin, endY, textPaint);
                path.MoveTo(topX, endTopY);
                path.LineTo(topX + 8, endTopY);
                path.LineTo(topX + 4, endTopY - 8);
                path.Close();
                break;
            // With no start marker, only non-zero legs are drawn and no arrow is added.
            case "n/a":
                if (topLength > 0) g.DrawLine(leftSideX, topY, rightSideX, topY, linePaint);
                if (bottomLength > 0) g.DrawLine(leftSideX, bottomY, rightSideX, bottomY, linePaint);
                break;
        }

        // n/a leaves the path empty, so nothing is filled.
        if (path.IsEmpty) return;

        // The text paint is switched to fill so the arrow is a solid triangle; it is not reused
        // afterwards.
        textPaint.Style = SKPaintStyle.Fill;
        g.DrawPath(path, textPaint);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        var pointsPerNode = nodes.CreateNodes(1, NumLights, Prop.ChannelsPerNode,
            Prop.IsRgbPixels, Prop.ChannelInfo);
        var actualNodeCount = nodes.Nodes.Count;
        // +2 adds one column for each side, so the sides line up outside the horizontal legs.
        var maxLeg = Math.Max(ParmInfo[0].Value, ParmInfo[2].Value) + 2;

        SetBufferSize(actualNodeCount, 1);

        var startLocation = Prop.StartLocation;
        var left = startLocation.Contains(StartLocationLeft);
        var bottom = startLocation.StartsWith(StartLocationBottom);
        var ccw = startLocation.EndsWith(StartLocationCcw);

        // first we mimic a turtle robot with heading and step.
        // Movement probably not needed for a single size window
        int[] stepX = [0, 1, 0, -1];
        // Headings by index 0..3: north, east, south, west. The same tables serve both directions
        // because the step is multiplied by nextNode.
        int[] stepY = [1, 0, -1, 0];

        // offset from prop location to left, upper corner; 
        // ranges from 0 to (width or height of frame -1) for that corner. Corners are all at +0.5, for those who think it doesn't work;
        // sometimes that's correct, sometimes its not.
        var xFrame = left ? 0 : maxLeg - 1;
        // The start row is 0 for bottom starts, else the top row of the side.
        var yFrame = bottom ? 0 : ParmInfo[1].Value - 1;


        // ccw means get smaller, so is easier; CW and default is forward.
        int nextNode = ccw ? -1 : 1;

        // movement when we hit a corner depends on cw or ccw and our current location.
        int move = ccw ? 3 : 1;

        // "corners" refer to corners of the frame, and for our array, are at the start and end.
        var stepSlot = 0; // manifest start at the bottom left corner

        // This could be simplified from a truth table, but the logic is easier to follow.
        switch (startLocation)
        {
            case StartLocationBottomLeftCw: // 1
                stepSlot = 0;
                break;
            case StartLocationTopLeftCcw: // 2
                stepSlot = 0; // facing east at upper left corner
                break;
            case StartLocationTopRightCw:
                stepSlot = 2; // facing west at upper right corner
                break;
            case StartLocationBottomRightCcw:
                stepSlot = 2; // facing west at lower right corner
                break;
            case StartLocationTopLeftCw:
                stepSlot = 1; // facing north at upper left corner
                // Starts on the vertical, so the start column shifts by the difference between the
                // two legs.
                xFrame += ParmInfo[2].Value - ParmInfo[0].Value; // slide to other end of manifest
                break;
            case StartLocationTopRightCcw:
                stepSlot = 1; // facing north at upper right corner
                xFrame += ParmInfo[0].Value - ParmInfo[2].Value; // slide to other end of manifest
                break;
            case StartLocationBottomRightCw:
                stepSlot = 3; // facing south at lower right corner
                xFrame += ParmInfo[2].Value - ParmInfo[0].Value; // slide to other end of manifest
                break;
            case StartLocationBottomLeftCcw:
                stepSlot = 3; // facing south at lower left corner
                xFrame += ParmInfo[0].Value - ParmInfo[2].Value; // slide to other end of manifest
                break;
            case "n/a":
                // just use the left side as the manifest. Assume single strand started at the top
                if (ParmInfo[0].Value < ParmInfo[2].Value)
                {
                    // Runs backwards from the last node when the top leg is shorter.
                    nextNode = -1;
                }
                else
                {
                    xFrame = 0; // on right side, ignores 2nd vertical
                    yFrame = 0;
                }

                break;
        }

        // For backward runs the buffer index counts down from the last node.
        var index = nextNode < 0 ? actualNodeCount - 1 : 0;
        for (var nodeNum = 0; nodeNum < actualNodeCount; nodeNum++)
        {
            nodes.Nodes[nodeNum].UpdateBufferPoint(index, 0);
            index += nextNode;

            // Each node gets pointsPerNode points, walked along the frame one cell at a time.
            for (var element = 0; element < pointsPerNode; element++)
            {
                // Cell centers are mapped into [-0.5, 0.5] on both axes.
                nodes.Nodes[nodeNum].AppendScreenCoord((xFrame + 0.5F) / maxLeg - 0.5F,
                    (yFrame + 0.5F) / ParmInfo[1].Value - 0.5F, 1);

                // move cursor to next position
                var frameXtoAdd = xFrame + stepX[stepSlot] * nextNode;
                var frameYtoAdd = yFrame + stepY[stepSlot] * nextNode;
                // Stepping off the grid means a corner: turn once and take the step in the new
                // heading. One turn is enough for a rectangle.
                if (frameXtoAdd < 0 || frameXtoAdd >= maxLeg || frameYtoAdd < 0 || frameYtoAdd >= ParmInfo[1].Value)
                {
                    stepSlot = (stepSlot + move) % 4;
                    frameXtoAdd = xFrame + stepX[stepSlot] * nextNode;
                    frameYtoAdd = yFrame + stepY[stepSlot] * nextNode;
                }

                xFrame = frameXtoAdd;
                yFrame = frameYtoAdd;
            }
        }
    }
}
