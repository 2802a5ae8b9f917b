/*
 * Builds a 360-degree tree preview for single-colour light strings, with one node per tier, each
 * drawn as a stack of circles of points that narrow toward the apex. InitTree360 reads the five
 * parameters, derives how many circles each tier has and how many points the base circle holds,
 * then projects the points onto a tilted, optionally truncated cone. PaintShapeDiagram draws a
 * triangle with numbered tier lines, and RGB pixels are rejected both by CheckForErrors and by an
 * early return in InitTree360.
 */
using System;
using System.Globalization;
using System.Reflection;

using SkiaSharp;

namespace ZenriVel.Preview
{
    /// <summary>Tree360 shape.</summary>
    /// <seealso cref="ShapeWithOffset" />
    public class ShapeTree_360_tiers : ShapeWithOffset
    {
        /// <summary>The early tilt.</summary>
        private float tilt;

        /// <summary>The parameter information about the tree.</summary>
        [field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override ShapeParameter[] ParmInfo { get; } =
        {
            new ShapeBase.ShapeParameter(1, 50, 3, _ => "Number of tiers"),
            new ShapeBase.ShapeParameter(1, 100, 10, _ => "Vertical Density"),
            new ShapeBase.ShapeParameter(1, 100, 10, _ => "Horizontal Density"),
            new ShapeBase.ShapeParameter(0, 50, 0, _ => "Truncate cone %"),
            new ShapeBase.ShapeParameter(0, 90, 4, _ => "Tilt forward (degrees)"),
        };

        /// <summary>Initializes a new instance of the <see cref="ShapeTree_360_tiers" /> class.</summary>
        /// <param name="prop">The property.</param>
        public ShapeTree_360_tiers(PropClass? prop)
            : base(prop)
        {
        }

        /// <summary>
        /// Uses the shared bottom/top start locations; only the Top prefix is checked here.
        /// </summary>
        public override string[] StartLocations => StartLocationsBottomTop;

        public override SKSize DefaultSize => new SKSize(.5F, 1F);

        /// <summary>Initializes the shape.</summary>
        /// <param name="nodes">The nodes.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitShape(PropNodeCollection nodes)
        {
            // All layout work happens in InitTree360.
            InitTree360(nodes);
        }

        /// <summary>Plots points for the shape diagram.</summary>
        /// <param name="g">The graphics.</param>
        /// <param name="wi">The width.</param>
        /// <param name="ht">The ht.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
        {
            // The font and paints are disposed when painting ends.
            using var font = new SKFont(DiagramTypefaceStandard, 12F, scaleX: 1F, skewX: 0F);
            using var textPaint = CreateDiagramTextPaint(font);
            using var linePaint = CreateDiagramLinePaint();

            bool isTop = Prop.StartLocation.StartsWith("Top");
            int tierCount = ParmInfo[0].Value;
            // The triangle base is the smaller of the width and half the height (integer halving),
            // e.g. 200 by 300 gives 150, centred with xoff 25.
            float baseWidth = Math.Min(wi, ht / 2);
            float xoff = (wi - baseWidth) / 2;
            float xmid = wi / 2F;

            // draw tree
            g.DrawLine(xoff, ht, xmid, 0, linePaint);
            g.DrawLine(xoff + baseWidth, ht, xmid, 0, linePaint);
            if (tierCount <= 0)
            {
                return;
            }

            // Pixel height per tier, e.g. 300 pixels over 3 tiers gives 100; above 7 pixels, or
            // with one tier, every tier line is drawn.
            float vAdj = (float)ht / tierCount;
            if (vAdj > 7F || tierCount == 1)
            {
                // text will fit on each tier line
                float ypos = ht - 1;
                for (int tierIdx = 0; tierIdx < tierCount; tierIdx++)
                {
                    // Bottom starts number tiers from 1 at the base; top starts number them from 1
                    // at the apex.
                    int lblIdx = isTop ? tierCount - tierIdx : tierIdx + 1;
                    string line = lblIdx.ToString(CultureInfo.CurrentCulture);
                    float textWidth = textPaint.MeasureText(line);
                    // Tier lines narrow linearly toward the apex, e.g. the second of 3 tiers spans
                    // two thirds of the base width.
                    float xDelta = baseWidth * (1F - ((float)tierIdx / tierCount)) / 2F;
                    g.DrawLine(xmid - xDelta, ypos, xmid + xDelta, ypos, linePaint);
                    // When tiers are shorter than the 12-point font, only the first and last
                    // labels are drawn to avoid overlap.
                    if (font.Size < vAdj || tierIdx == 0 || tierIdx == tierCount - 1)
                    {
                        // Keeps the label from being drawn above the top edge.
                        float textY = Math.Max(0F, ypos - 3F);
                        g.DrawText(line, xmid - textWidth / 2F, textY, textPaint);
                    }
                    ypos -= vAdj;
                }
            }
            else
            {
                // With crowded tiers no lines are drawn; only the labels for the top tier count
                // and "1" go at opposite ends, swapped by start location.
                string line = tierCount.ToString(CultureInfo.CurrentCulture);
                float ypos = isTop ? ht - font.Size : 2F + font.Size;
                float textWidth = textPaint.MeasureText(line);
                g.DrawText(line, xmid - textWidth / 2F, ypos, textPaint);
                line = "1";
                textWidth = textPaint.MeasureText(line);
                ypos = isTop ? 2F + font.Size : ht - font.Size;
                g.DrawText("1", xmid - textWidth / 2F, ypos, textPaint);
            }
        }

        /// <summary>Gets an array of nodes per string for the shape.</summary>
        internal override void UpdateNodesPerString()
        {
            // Passes the tier count and 1, one node for each tier string.
            UpdateNodesPerString(ParmInfo[0].Value, 1);
        }

        /// <summary>Checks for errors in the shape settings</summary>
        /// <returns>A string of errors or null if no errors</returns>
        public override string? CheckForErrors()
        {
            // can only be string format
            return Prop.IsRgbPixels
                ? "This shape cannot be used with RGB pixels"
                : base.CheckForErrors();
        }

        /// <summary>Appends the screen coordinate.</summary>
        /// <param name="node">The node.</param>
        /// <param name="xpct">The x percentage.</param>
        /// <param name="ypct">The y percentage.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void AppendScreenCoord(PropNodeClass node, double xpct, double ypct)
        {
            double angle = (xpct * 2 * Math.PI) - Math.PI;
            double cosine = Math.Cos(angle);
            // Brightness is linear in the cosine: 1 gives 1.0 and -1 gives about 0.33.
            double brightness = (cosine / 3) + 0.6666666;
            // Radius shrinks linearly from 0.5 at the base to 0 at the apex.
            double radiusPct = (1 - ypct) / 2;
            double px = radiusPct * cosine;
            double py = radiusPct * Math.Sin(angle);

            // Centres the height, then shifts each point by its depth times the tilt factor.
            double y = ypct - 0.5 - (px * tilt);

            node.AppendScreenCoord((float)py, (float)y, (float)brightness);
        }

        /// <summary>Initializes the tree.</summary>
        /// <param name="nodes">The nodes.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void InitTree360(PropNodeCollection nodes)
        {
            int parm_tier_cnt = ParmInfo[0].Value;
            int parm_v_density = ParmInfo[1].Value;
            int parm_h_density = ParmInfo[2].Value;
            float coneTruncate = ConeTruncate(ParmInfo[3].Value);
            tilt = CalcTiltFactor(ParmInfo[4].Value);
            // Zero parameters or RGB pixels leave the node collection and buffer untouched.
            if (parm_tier_cnt == 0 || parm_v_density == 0 || parm_h_density == 0 || Prop.IsRgbPixels)
            {
                return;
            }

            bool isTop = Prop.StartLocation.StartsWith("Top");
            int channelsPerNode = Prop.ChannelsPerNode;
            // A single tier with vertical density above 50 uses (density - 33) * 4 circles, e.g.
            // 60 gives 108, while 50 stays 50.
            int circlesPerTier = parm_tier_cnt > 1 || parm_v_density <= 50
                ? parm_v_density
                : (parm_v_density - 33) * 4;
            int totalCircles = circlesPerTier * parm_tier_cnt;
            // Point count for the base circle, e.g. 30 circles with horizontal density 10 gives
            // 30*2*10/10+1 = 61.
            int def_desired = (totalCircles * 2 * parm_h_density / 10) + 1;
            for (int pidx = 0; pidx < parm_tier_cnt; pidx++)
            {
                // Top starts number strings from the top tier, so string pidx sits in buffer row
                // yval.
                int yval = isTop ? parm_tier_cnt - 1 - pidx : pidx;
                PropNodeClass node = new PropNodeClass(pidx, channelsPerNode, 0, yval);
                node.SetNodeChannels(0, Prop.ChannelInfo!);
                nodes.AddNode(node);

                for (int plidx = 0; plidx < circlesPerTier; plidx++)
                {
                    // The circle's height as a fraction of all circles, e.g. tier 1 circle 5 of 10
                    // per tier over 30 circles gives 0.5, then scaled by the truncation factor.
                    double ypct = (double)(yval * circlesPerTier + plidx) / totalCircles * coneTruncate;
                    // Higher circles get proportionally fewer points, e.g. 61 at 0.5 gives 30.5
                    // and a step of about 0.033.
                    double desired = def_desired * (1 - ypct);
                    double xStep = 1 / desired;
                    double xpct = 0;
                    while (xpct < 1)
                    {
                        AppendScreenCoord(node, xpct, ypct);
                        xpct += xStep;
                    }
                }
            }
            // The buffer is one column wide with one row per tier.
            SetBufferSize(1, parm_tier_cnt);
            nodes.SortNodesByBrightness();
        }
    }
}
