/*
 * Lays out matrix props: grids of strings, each folded into back-and-forth strands, in horizontal
 * or vertical form, either as a plain rectangle or fitted to a four-point quad. ShapeMatrix holds
 * the shared string-count, lights-per-string, fold and alternate parameters and validates how they
 * combine. The rectangle classes derive from ShapeMatrix, while the quad classes take the same
 * parameters from ShapeFreeformQuad. Each InitShape derives the strand count (folds + 1) and the
 * strand length (lights / strands). It then creates one node per pixel for RGB props, or one node
 * per string that collects a screen coordinate for each of its lights. Rectangle layouts centre
 * coordinates on zero; quad layouts stay in 0..1 and are mapped onto the corner points.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public abstract class ShapeMatrix : ShapeWithOffset
    {
        /// <summary>
        /// Number of strings: 1..1000, default 16.
        /// </summary>
        public ShapeParameter StringCount { get; } = ShapeBase.CreateStringCountParm(1, 1000, 16);

        /// <summary>
        /// Lights on one string before folding: 1..9999, default 50.
        /// </summary>
        public ShapeParameter LightsPerString { get; } = CreateLightsPerStringParm(1, 9999, 50);

        /// <summary>
        /// Folds 0..200. Each fold adds one strand, so a string has FoldCount + 1 strands.
        /// </summary>
        public ShapeParameter FoldCount { get; } = ShapeBase.CreateFoldCountParm(0, 200);

        /// <summary>
        /// Only a value of 1 turns alternating on in the InitShape methods.
        /// </summary>
        public ShapeParameter Alternate { get; } = ShapeBase.CreateAlternateNodesParm();

        protected ShapeMatrix(PropClass prop) : base(prop)
        {
        }

        public override string CheckForErrors()
        {
            // Base errors come first; an empty string means every check passed.
            string result = base.CheckForErrors();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            // Each strand needs at least one light, so with 50 lights any fold count of 50 or more
            // is rejected.
            if (FoldCount.Value >= LightsPerString.Value)
            {
                return "Folds must be less than the " + LightsPerString.Label(this);
            }

            // RGB strands must all have the same length. Example: 50 pixels with 3 folds gives
            // division 4, and 50 % 4 = 2, so this error is returned; with 4 folds, 5 divides 50
            // evenly. Non-RGB props skip this check.
            if (Prop.IsRgbPixels && FoldCount.Value + 1 is var division && division > 0 &&
                LightsPerString.Value % division != 0)
            {
                return "Strands are not an even length. To make them even, the number of pixels must be divisible by [# of folds + 1].";
            }
            return string.Empty;
        }

        internal override void UpdateNodesPerString()
        {
            UpdateNodesPerString(StringCount.Value, LightsPerString.Value);
        }
    }

    public class ShapeMatrix__Horizontal__Quad : ShapeFreeformQuad
    {
        public ShapeMatrix__Horizontal__Quad(PropClass prop) : base(prop)
        {
        }

        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            DrawHorizontalMatrix(g, width, height, StringCount.Value, FoldCount.Value);
        }

        internal override void InitShape(PropNodeCollection nodes)
        {
            EnsureFourPoints();

            // A string count below 1 returns before any buffer size or node is set.
            if (StringCount.Value < 1)
            {
                return;
            }

            bool alternate = Alternate.Value == 1;
            // Example: 16 strings of 50 lights with 4 folds give strand 5, numStrands 80,
            // strandLen 10 and totalLen 50. With 3 folds, integer division gives strandLen 12 and
            // totalLen 48.
            int strand = FoldCount.Value + 1;
            int numStrands = StringCount.Value * strand;
            int strandLen = LightsPerString.Value / strand;
            int totalLen = strandLen * strand;

            int channelsPerNode = Prop.ChannelsPerNode;

            string layout = Prop.StartLocation;
            // Start locations are read by suffix and prefix: a value ending in "Left" starts the
            // first strand at the left, and a value starting with "Bottom" puts strand 0 on the
            // bottom row.
            bool startsLeft = layout.EndsWith("Left");
            bool bBottom = layout.StartsWith("Bottom");

            if (Prop.IsRgbPixels)
            {
                // One buffer column for each light in a strand and one row for each strand across
                // all strings.
                SetBufferSize(strandLen, numStrands);
                for (int strandNum = 0; strandNum < numStrands; ++strandNum)
                {
                    int stringNum = strandNum / strand;
                    int strandNumWithinString = strandNum % strand;
                    for (int intraStrandNum = 0; intraStrandNum < strandLen; ++intraStrandNum)
                    {
                        // Strands within a string alternate direction. With startsLeft true,
                        // strand 0 gives true != true = false, so xNode = intraStrandNum runs
                        // 0..strandLen-1; strand 1 runs the other way.
                        int xNode = startsLeft != (strandNumWithinString % 2 == 0)
                            ? strandLen - intraStrandNum - 1
                            : intraStrandNum;
                        // Strands are numbered across all strings; when not starting at the
                        // bottom, strand 0 takes the highest row index.
                        int yNode = bBottom ? strandNum : numStrands - strandNum - 1;
                        PropNodeClass node = new(stringNum, channelsPerNode, xNode, yNode);
                        // Position along the unfolded string, so strand 1 of a string continues at
                        // strandLen rather than restarting at 0.
                        int nodeNum = strandNumWithinString * strandLen + intraStrandNum;
                        nodes.SetChannelsAndAdd(node, nodeNum, Prop.ChannelInfo, totalLen, alternate);
                        // Cell centres in 0..1: with strandLen 10, xNode 0 maps to 0.05 and xNode
                        // 9 to 0.95.
                        node.AppendScreenCoord((xNode + 0.5f) / strandLen, (yNode + 0.5f) / numStrands); // use strandLen instead of totalLen as divisor
                    }
                }
            }
            else // single channel string
            {
                // A single-channel string is one node for the whole string, so the buffer is one
                // column with one row per string.
                SetBufferSize(1, StringCount.Value);
                // f counts the strands walked so far and is not reset per string. With 4 folds and
                // strandLen 10, string 1 therefore begins at f = 5, the row after string 0's last
                // strand.
                float f = 0;
                for (int nodeIndex = 0; nodeIndex < StringCount.Value; ++nodeIndex)
                {
                    int position = 0;
                    int step = 1;
                    int yNode = bBottom ? nodeIndex : StringCount.Value - nodeIndex - 1;
                    PropNodeClass node = new(nodeIndex, channelsPerNode, 0, yNode);
                    node.SetNodeChannels(0, Prop.ChannelInfo);
                    nodes.AddNode(node);
                    // position walks 0..strandLen-1 and back. When it steps out of range, the step
                    // reverses and position is brought back to the end cell, so the next strand
                    // starts in the same column on the next row (…, 8, 9, then 9, 8, …).
                    for (int iStrand = 0; iStrand < totalLen; ++iStrand)
                    {
                        // When not starting at the bottom, lightY counts rows down from the
                        // highest strand row.
                        float lightY = bBottom ? f : numStrands - f - 1;
                        node.AppendScreenCoord((position + 0.5f) / strandLen, (lightY + 0.5f) / numStrands);

                        position += step;
                        if (position < 0 || position >= strandLen)
                        {
                            step = -step;
                            position += step;
                            f += 1;
                        }
                    }
                }
            }
        }

        protected override SKPoint ConvertBaseToScreen(SKPoint basePt)
        {
            // Y blends along the edge from point 3 to point 0 and along the edge from point 2 to
            // point 1, then X blends between those two edge points.
            SKPoint r1 = DotNetShared.MathUtils.Interpolate(FreeformPoints[3], FreeformPoints[0], basePt.Y);
            SKPoint r2 = DotNetShared.MathUtils.Interpolate(FreeformPoints[2], FreeformPoints[1], basePt.Y);
            float x = DotNetShared.MathUtils.Interpolate(r1.X, r2.X, basePt.X);
            float y = DotNetShared.MathUtils.Interpolate(r1.Y, r2.Y, basePt.X);
            return new SKPoint(x, y);
        }

        protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
        {
            // InitShape has already set the coordinates, so they go to the prop unchanged.
            Prop.UpdateScreenCoordinates(nodes);
        }
    }

    public class ShapeMatrix__Horizontal__Rectangle : ShapeMatrix
    {
        public ShapeMatrix__Horizontal__Rectangle(PropClass prop) : base(prop)
        {
            // The order here is the order the parameters are listed in.
            ParmInfo = new[]
            {
                StringCount, LightsPerString, FoldCount, Alternate
            };
        }

        public override string[] StartLocations => StartLocationsMatrix;

        protected override ShapeParameter[] ParmInfo { get; }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            DrawHorizontalMatrix(g, width, height, StringCount.Value, FoldCount.Value);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitShape(PropNodeCollection nodes)
        {
            // Same layout as the horizontal quad; only the coordinate origin differs.
            if (StringCount.Value < 1)
            {
                return;
            }

            bool alternate = Alternate.Value == 1;
            int strand = FoldCount.Value + 1;
            int numStrands = StringCount.Value * strand;
            int strandLen = LightsPerString.Value / strand;
            int totalLen = strandLen * strand;

            int channelsPerNode = Prop.ChannelsPerNode;

            string layout = Prop.StartLocation;
            bool startsLeft = layout.EndsWith("Left");
            bool bBottom = layout.StartsWith("Bottom");

            if (Prop.IsRgbPixels)
            {
                SetBufferSize(strandLen, numStrands);
                for (int strandNum = 0; strandNum < numStrands; ++strandNum)
                {
                    int stringNum = strandNum / strand;
                    int strandNumWithinString = strandNum % strand;
                    for (int intraStrandNum = 0; intraStrandNum < strandLen; ++intraStrandNum)
                    {
                        int xNode = startsLeft != (strandNumWithinString % 2 == 0)
                            ? strandLen - intraStrandNum - 1
                            : intraStrandNum;
                        int yNode = bBottom ? strandNum : numStrands - strandNum - 1;
                        PropNodeClass node = new(stringNum, channelsPerNode, xNode, yNode);
                        int nodeNum = strandNumWithinString * strandLen + intraStrandNum;
                        nodes.SetChannelsAndAdd(node, nodeNum, Prop.ChannelInfo, totalLen, alternate);
                        // Subtracting 0.5 centres the grid on zero, so coordinates run from -0.5
                        // to 0.5: with strandLen 10, xNode 0 maps to -0.45.
                        node.AppendScreenCoord((xNode + 0.5f) / strandLen - 0.5f, (yNode + 0.5f) / numStrands - 0.5f); // use strandLen instead of totalLen as divisor
                    }
                }
            }
            else // single channel string
            {
                SetBufferSize(1, StringCount.Value);
                float f = 0;
                for (int nodeIndex = 0; nodeIndex < StringCount.Value; ++nodeIndex)
                {
                    int position = 0;
                    int step = 1;
                    int yNode = bBottom ? nodeIndex : StringCount.Value - nodeIndex - 1;
                    PropNodeClass node = new(nodeIndex, channelsPerNode, 0, yNode);
                    node.SetNodeChannels(0, Prop.ChannelInfo);
                    nodes.AddNode(node);
                    for (int iStrand = 0; iStrand < totalLen; ++iStrand)
                    {
                        float lightY = bBottom ? f : numStrands - f - 1;
                        // Same back-and-forth walk as the RGB branch, shifted by -0.5 to centre on
                        // zero.
                        node.AppendScreenCoord((position + 0.5f) / strandLen - 0.5f, (lightY + 0.5f) / numStrands - 0.5f);
                        position += step;
                        if (position < 0 || position >= strandLen)
                        {
                            step = -step;
                            position += step;
                            f += 1;
                        }
                    }
                }
            }
        }
    }

    public class ShapeMatrix__Vertical__Quad : ShapeFreeformQuad
    {
        public ShapeMatrix__Vertical__Quad(PropClass prop) : base(prop)
        {
        }

        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            string layout = Prop.StartLocation;
            // The prefix "Top" and the suffix "Left" pick the diagram's start corner.
            DrawVerticalMatrix(g, width, height, StringCount.Value, FoldCount.Value, layout.EndsWith("Left"), layout.StartsWith("Top"));
        }

        internal override void InitShape(PropNodeCollection nodes)
        {
            EnsureFourPoints();

            if (StringCount.Value < 1)
            {
                return;
            }

            bool alternate = Alternate.Value == 1;
            int strand = FoldCount.Value + 1;
            int numStrands = StringCount.Value * strand;
            int strandLen = LightsPerString.Value / strand;
            int totalLen = strandLen * strand;
            int channelsPerNode = Prop.ChannelsPerNode;

            string layout = Prop.StartLocation;
            bool startsLeft = layout.EndsWith("Left");
            bool bTop = layout.StartsWith("Top");

            if (Prop.IsRgbPixels)
            {
                // Transposed from the horizontal form: one column for each strand and one row for
                // each light in a strand.
                SetBufferSize(numStrands, strandLen);
                for (int strandNum = 0; strandNum < numStrands; ++strandNum)
                {
                    int stringNum = strandNum / strand;
                    // Strands are columns here, numbered from the left when starting left and
                    // mirrored otherwise.
                    int xNode = startsLeft ? strandNum : numStrands - strandNum - 1;
                    float x = (xNode + 0.5f) / numStrands;
                    int strandNumWithinString = strandNum % strand;
                    for (int intraStrandNum = 0; intraStrandNum < strandLen; ++intraStrandNum)
                    {
                        // Unlike the horizontal form, this compares with ==. With bTop true,
                        // strand 0 (even) gives yNode = strandLen - 1 - i, so it starts at the
                        // highest row index and alternate strands reverse.
                        int yNode = bTop == (strandNumWithinString % 2 == 0)
                            ? strandLen - intraStrandNum - 1
                            : intraStrandNum;
                        float y = (yNode + 0.5f) / strandLen;
                        PropNodeClass node = new(stringNum, channelsPerNode, xNode, yNode);
                        int nodeNum = strandNumWithinString * strandLen + intraStrandNum;
                        nodes.SetChannelsAndAdd(node, nodeNum, Prop.ChannelInfo, totalLen, alternate);
                        node.AppendScreenCoord(x, y);
                    }
                }
            }
            else // single channel string
            {
                SetBufferSize(StringCount.Value, 1);
                // xMult counts strands across all strings, as f does in the horizontal form, so
                // each string's columns follow on from the previous string's.
                int xMult = 0;
                for (int s = 0; s < StringCount.Value; ++s)
                {
                    int position = 0;
                    int step = 1;
                    int xNode = startsLeft ? s : StringCount.Value - s - 1;
                    PropNodeClass node = new(s, channelsPerNode, xNode, 0);
                    node.SetNodeChannels(0, Prop.ChannelInfo);
                    nodes.AddNode(node);
                    for (int i = 0; i < totalLen; ++i)
                    {
                        float y = (position + 0.5f) / strandLen;
                        float lightX = startsLeft ? xMult : numStrands - xMult - 1;
                        node.AppendScreenCoord((lightX + 0.5f) / numStrands, y);

                        position += step;
                        // At a strand end the direction reverses and the walk moves to the next
                        // column, keeping the same row for the first light of the new strand.
                        if (position < 0 || position >= strandLen)
                        {
                            step = -step;
                            position += step;
                            xMult++;
                        }
                    }
                }
            }
        }

        protected override SKPoint ConvertBaseToScreen(SKPoint basePt)
        {
            return ConvertToScreenVerticalQuad(basePt);
        }

        protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
        {
            Prop.UpdateScreenCoordinates(nodes);
        }
    }

    public class ShapeMatrix__Vertical__Rectangle : ShapeMatrix
    {
        public ShapeMatrix__Vertical__Rectangle(PropClass prop) : base(prop)
        {
            ParmInfo = new[]
            {
                StringCount, LightsPerString, FoldCount, Alternate
            };
        }

        public override string[] StartLocations => StartLocationsMatrix;

        protected override ShapeParameter[] ParmInfo { get; }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            string layout = Prop.StartLocation;
            // The prefix "Top" and the suffix "Left" pick the diagram's start corner.
            DrawVerticalMatrix(g, width, height, StringCount.Value, FoldCount.Value, layout.EndsWith("Left"), layout.StartsWith("Top"));
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitShape(PropNodeCollection nodes)
        {
            // Same layout as the vertical quad, but centred on zero.
            if (StringCount.Value < 1)
            {
                return;
            }

            bool alternate = Alternate.Value == 1;
            int strand = FoldCount.Value + 1;
            int numStrands = StringCount.Value * strand;
            int strandLen = LightsPerString.Value / strand;
            int totalLen = strandLen * strand;
            int channelsPerNode = Prop.ChannelsPerNode;

            string layout = Prop.StartLocation;
            bool startsLeft = layout.EndsWith("Left");
            bool bTop = layout.StartsWith("Top");

            if (Prop.IsRgbPixels)
            {
                SetBufferSize(numStrands, strandLen);
                for (int strandNum = 0; strandNum < numStrands; ++strandNum)
                {
                    int stringNum = strandNum / strand;
                    int xNode = startsLeft ? strandNum : numStrands - strandNum - 1;
                    // Centred on zero: with 80 strands, column 0 maps to about -0.494.
                    float x = (xNode + 0.5f) / numStrands - .5f;
                    int strandNumWithinString = strandNum % strand;
                    for (int intraStrandNum = 0; intraStrandNum < strandLen; ++intraStrandNum)
                    {
                        int yNode = bTop == (strandNumWithinString % 2 == 0)
                            ? strandLen - intraStrandNum - 1
                            : intraStrandNum;
                        float y = (yNode + 0.5f) / strandLen - .5f;
                        PropNodeClass node = new(stringNum, channelsPerNode, xNode, yNode);
                        int nodeNum = strandNumWithinString * strandLen + intraStrandNum;
                        nodes.SetChannelsAndAdd(node, nodeNum, Prop.ChannelInfo, totalLen, alternate);
                        node.AppendScreenCoord(x, y);
                    }
                }
            }
            else // single channel string
            {
                SetBufferSize(StringCount.Value, 1);
                int xMult = 0;
                for (int s = 0; s < StringCount.Value; ++s)
                {
                    int position = 0;
                    int step = 1;
                    int xNode = startsLeft ? s : StringCount.Value - s - 1;
                    PropNodeClass node = new(s, channelsPerNode, xNode, 0);
                    node.SetNodeChannels(0, Prop.ChannelInfo);
                    nodes.AddNode(node);
                    for (int i = 0; i < totalLen; ++i)
                    {
                        float y = (position + 0.5f) / strandLen - .5f;
                        float lightX = startsLeft ? xMult : numStrands - xMult - 1;
                        // Same walk as the vertical quad, with both coordinates shifted by -0.5.
                        node.AppendScreenCoord((lightX + 0.5f) / numStrands - .5f, y);
                        position += step;
                        if (position < 0 || position >= strandLen)
                        {
                            step = -step;
                            position += step;
                            xMult++;
                        }
                    }
                }
            }
        }
    }
}
