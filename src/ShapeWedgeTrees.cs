using System;
using System.Reflection;
using SkiaSharp;
using static JalroNia.Shared.Literals;

// ReSharper disable MemberHidesStaticFromOuterClass

namespace ZenriVel.Preview;

/// <summary>
///     Analog of ShapeCone.
///     A tree of "C" bulbs. 
///     The tree can be oriented in any of 8 directions.
///     It can be cut off at the top, to create a candle.
///     It can be tilted forward to simulate perspective. It not tilted, the bottom is a level base.
/// </summary>
public abstract class ShapeWedgeTrees : ShapeMatrix
{
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal const float DefaultWidth = 0.5F;

    /// <summary>
    ///     Defines the part of the cone to show (assumes the tree is a cone)
    /// </summary>
    protected ShapeParameter TruncateCone { get; } = new(0, 50, 0, _ => "Truncate cone %");

    /// <summary>
    ///     Defines the tilt forward of the tree (assumes the tree is a cone)
    /// </summary>
    protected ShapeParameter ForwardTilt { get; } = CreateTiltForwardParm(0, 90, 4);

    /// <summary>
    /// Width starts at DefaultWidth so a new tree is half as wide as it is tall, matching
    /// DefaultSize.
    /// </summary>
    protected ShapeWedgeTrees(PropClass prop) : base(prop)
    {
        ScaleX = DefaultWidth;
    }

    public override string[] StartLocations => StartLocationsMatrix;

    public override SKSize DefaultSize => new(DefaultWidth, 1);

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int width, int height)
    {
        var startLocation = Prop.StartLocation;
        DrawVerticalMatrix(g, width, height, StringCount.Value, FoldCount.Value,
            startLocation.EndsWith(StartLocationLeft), startLocation.StartsWith(StartLocationTop));
    }

    /// <summary>
    ///     Initialize the nodes. There can be multiple strings, each making a complete wedge tree.
    /// </summary>
    /// <param name="degrees">number degrees of the cone that should be filled</param>
    /// <param name="isLtoR"></param>
    /// <param name="nodes">where to add the new nodes</param>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal void InitWedgeTree(int degrees, bool isLtoR, PropNodeCollection nodes)
    {
        // With no strings there is nothing to lay out, and no buffer size or brightness sort is
        // done.
        if (StringCount.Value < 1)
        {
            return;
        }

        var alt = Alternate.Value == 1;
        var numFolds = FoldCount.Value + 1;
        var totalStrands = StringCount.Value * numFolds;

        // Integer division drops any remainder, e.g. 50 lights with 2 folds (3 strands) gives 16
        // per strand and 48 in total.
        var numLightsPerString = LightsPerString.Value / numFolds; // number of lights per strand
        var totalLights = numLightsPerString * numFolds; // make sure it's an exact number of folds
        var channelsPerNode = Prop.ChannelsPerNode;
        var truncate = ConeTruncate(TruncateCone.Value);
        var tilt = CalcTiltFactor(ForwardTilt.Value);
        var angleSpan = Degrees2Radians(degrees);
        double dirFactor = isLtoR ? 1 : -1;
        // The strands fan out symmetrically around angle 0, from -span/2 up to +span/2; the sign
        // flips the sweep for right-to-left.
        var start = -dirFactor * angleSpan / 2;
        // The step divides the span by totalStrands, not totalStrands-1, so the last strand stops
        // one step short of the far edge.
        var angleStep = dirFactor * angleSpan / totalStrands;
        var startsAtTop = Prop.StartLocation.StartsWith(StartLocationTop);

        if (Prop.IsRgbPixels)
        {
            SetBufferSize(totalStrands, numLightsPerString);
            //math angle, like on a unit circle
            for (var s = 0; s < totalStrands; s++)
            {
                var stringBlock = s / numFolds;
                var foldIndex = s % numFolds;

                // Right-to-left numbers the strands from the far end, so string 0 stays on the
                // visual start side.
                var stringNum = isLtoR ? s : totalStrands - s - 1;
                var angle = start + s * angleStep;
                var y = (float)Math.Sin(angle);
                var x = (float)Math.Cos(angle);
                var brightness = GetBrightnessFromTrigValue(x);

                for (var step = 0; step < numLightsPerString; step++) // start at 0
                {
                    // Even folds run one way and odd folds the other, so a folded string zigzags;
                    // startsAtTop chooses which way fold 0 runs.
                    var topDown = startsAtTop == (foldIndex % 2 == 0) ? numLightsPerString - step - 1 : step;
                    // The +0.5 centers each bulb in its slot, e.g. 10 lights put the first bulb at
                    // 0.05 before truncation.
                    var ypct = (topDown + 0.5F) / numLightsPerString * truncate;
                    var node = new PropNodeClass(stringBlock, channelsPerNode, stringNum, topDown);
                    var nodeIndex = foldIndex * numLightsPerString + step;
                    nodes.SetChannelsAndAdd(node, nodeIndex, Prop.ChannelInfo, totalLights,
                        alt);
                    // a perspective tilt moves the lights down
                    var poffset = (1 - ypct) * 0.5F; // how far perpendicular to the radius
                    // Bulbs nearer the base (smaller ypct) sit farther out, so the tilt drops
                    // them more; x weights it toward strands facing the viewer.
                    var depth = poffset * x;
                    var xOffset = poffset * y;
                    node.AppendScreenCoord(xOffset, ypct - 0.5F - depth * tilt, brightness);
                }
            }
        }
        else
        {
            // non-RGB can have multiple strands per cone, each making its own wedge tree
            SetBufferSize(StringCount.Value, 1);
            // Carries the strand angle across outer iterations, so each later string continues
            // from where the previous one stopped.
            var lastStrand = 0;
            for (var s = 0; s < StringCount.Value; s++)
            {
                var stepOnString = 0;
                var moveBy = 1;
                var stringNum = isLtoR ? s : StringCount.Value - s - 1;

                var node = new PropNodeClass(s, channelsPerNode, stringNum, 0);
                node.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(node, -1);

                // All totalLights bulbs are appended to one node, so a non-RGB string shows as a
                // single flex node.
                for (var step = 0; step < totalLights; step++)
                {
                    var ypct = (stepOnString + 0.5F) / numLightsPerString * truncate;
                    var angle = start + lastStrand * angleStep;
                    var y = (float)Math.Sin(angle);
                    var x = (float)Math.Cos(angle);
                    var brightness = GetBrightnessFromTrigValue(x);

                    // a perspective tilt moves the lights down
                    var poffset = (1 - ypct) * 0.5F; // how far perpendicular to the radius
                    var depth = poffset * x;
                    var xOffset = poffset * y;
                    node.AppendScreenCoord(xOffset, ypct - 0.5F - depth * tilt, brightness);

                    stepOnString += moveBy;

                    // Stays on the strand while inside [0, numLightsPerString); at either end it
                    // reverses and moves to the next strand angle.
                    if (stepOnString >= 0 && stepOnString < numLightsPerString) continue;

                    moveBy = -moveBy;
                    // Undoes the overshoot, so the turn-around bulb repeats the end slot on the
                    // next strand.
                    stepOnString += moveBy;
                    lastStrand++;
                }
            }
        }

        // Runs after every node has its coordinates, so brightness values exist for the sort.
        nodes.SortNodesByBrightness();
    }
}
