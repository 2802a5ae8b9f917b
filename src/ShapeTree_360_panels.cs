/*
 * Builds a 360-degree tree preview from copies of one user-drawn panel grid, arranged in up to 25
 * stacked tiers around a cone. Each tier has its own panel count and a pixel offset that rotates
 * its panels around the circumference. InitShape reads the start location, and InitPanelTree then
 * finds every cell each grid node occupies, lays the panels out tier by tier, creates prop nodes
 * and projects each cell onto the cone with truncation and forward tilt. UpdateNodesPerString
 * repeats the grid's per-string counts once per panel, and the custom grid is saved and loaded
 * alongside the base XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

using SkiaSharp;

namespace ZenriVel.Preview
{
    /// <summary>Shape Tree - 360 Panels.</summary>
    /// <seealso cref="ShapeWithOffset" />
    /// <seealso cref="IShapeCustom" />
    public class ShapeTree_360_panels : ShapeWithOffset, IShapeCustom
    {
        /// <summary>The non panel parameters.</summary>
        private const int NonPanelParms = 2;

        /// <summary>The maximum panel tiers.</summary>
        private const int MaxTiers = 25;

        /// <summary>The start locations for tree panels.</summary>
        private static readonly string[] StartLocationsTreePanels = { "Bottom Back CCW", "Bottom Back CW", "Top Back CCW", "Top Back CW" };

        /// <summary>The early tilt.</summary>
        private float tilt;

        /// <summary>The parameter information about the tree panels.</summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private readonly ShapeBase.ShapeParameter[] parmInfoTreePanels =
        {
            new ShapeBase.ShapeParameter(0, 50, 0, _ => "Truncate cone %"),
            new ShapeBase.ShapeParameter(0, 90, 4, _ => "Tilt forward (degrees)"),
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in top tier"), // 7
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 2"), // 8
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 3"), // 9
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 4"), // 10
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 5"), //11
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 6"), // 12
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 7"), // 13
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 8"), // 14
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 9"), // 15
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 10"), // 16
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 11"), // 17
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 12"), // 18
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 13"), // 19
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 14"), // 20
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 15"), // 21
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 16"), // 22
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 17"), // 23
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 18"), // 24
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 19"), // 25
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 20"), // 26
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 21"), // 27
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 22"), // 28
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 23"), // 29
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 24"), // 30
            new ShapeBase.ShapeParameter(0, 250, 0, _ => "# of panels in tier 25"), // 31
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset top tier"), // 32
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 2"), // 33
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 3"), // 34
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 4"), // 35
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 5"), // 36
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 6"), // 37
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 7"), // 38
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 8"), // 39
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 9"), // 40
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 10"), // 41
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 11"), // 42
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 12"), // 43
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 13"), // 44
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 14"), // 45
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 15"), // 46
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 16"), // 47
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 17"), // 48
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 18"), // 49
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 19"), // 50
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 20"), // 51
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 21"), // 52
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 22"), // 53
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 23"), // 54
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 24"), // 55
            new ShapeBase.ShapeParameter(-50, 50, 0, _ => "pixel offset tier 25")  // 56
        };

        public ShapeTree_360_panels(PropClass prop)
            : base(prop)
        {
            // The grid is created here and never replaced, so every later call (painting, XML,
            // layout, string counts) works on this one instance.
            CustomGrid = new CustomLayout(this, "Define Lights In Panel");
        }

        /// <summary>
        /// Holds the panel definition that InitPanelTree copies once for every panel in every tier.
        /// </summary>
        public CustomLayout CustomGrid { get; }

        /// <summary>
        /// Every entry has three words, so InitShape always passes the middle word to
        /// StartAngleHorizontal and uses the CCW/CW suffix for panel order.
        /// </summary>
        public override string[] StartLocations => StartLocationsTreePanels;

        /// <summary>
        /// The default size is half as wide as it is tall, matching the cone's base width to
        /// height.
        /// </summary>
        public override SKSize DefaultSize => new SKSize(.5F, 1F);

        /// <summary>
        /// Index 0 is the truncation percentage and index 1 the forward tilt; the tier counts and
        /// offsets follow.
        /// </summary>
        protected override ShapeParameter[] ParmInfo => parmInfoTreePanels;

        /// <summary>
        /// Entries 2 through 26 hold the 25 per-tier panel counts, from the top tier down.
        /// </summary>
        private IEnumerable<ShapeParameter> TierParms =>
            parmInfoTreePanels.Skip(NonPanelParms).Take(MaxTiers);

        /// <summary>
        /// Everything after the counts (entries 27 onward) holds the 25 per-tier offsets, in the
        /// same tier order, so both sequences can be paired by index.
        /// </summary>
        private IEnumerable<ShapeParameter> TierOffsets =>
            parmInfoTreePanels.Skip(NonPanelParms + MaxTiers);

        internal override void InitShape(PropNodeCollection nodes)
        {
            // Start location, for example "Bottom Back CCW", gives the horizontal start angle from
            // its middle word and the panel direction from its ending.
            string startLocation = Prop.StartLocation;
            var loc = startLocation.Split(' ');
            if (loc.Length == 3)
            {
                StartAngleHorizontal(loc[1]);
            }

            // A CCW ending makes panels run in increasing index order within each tier; CW
            // reverses them.
            InitPanelTree(startLocation.EndsWith("CCW"), nodes);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            // The diagram shows only the single panel grid, not the assembled tree.
            DrawCustomGrid(g, width, height, CustomGrid);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void UpdateNodesPerString()

        {
            // Each panel takes one copy of the grid's list, so tiers of 8, 0 and 6 panels give 14
            // copies, and empty tiers contribute nothing.
            int panelCount = TierParms.Sum(p => p.Value);
            // Clearing first keeps repeated calls from stacking copies onto an earlier result.
            NodesPerStringList.Clear();
            for (int i = 0; i < panelCount; i++)
            {
                NodesPerStringList.AddRange(CustomGrid.NodesPerString);
            }
        }

        /// <summary>Reads the XML attributes.</summary>
        /// <param name="reader">The reader.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            // Base attributes are read before the grid's, the same order WriteXmlAttributes uses,
            // so both sets share one element.
            base.ReadXmlAttributes(reader);
            CustomGrid.ReadXmlAttributes(reader);
        }

        /// <summary>Writes the XML attributes.</summary>
        /// <param name="writer">The writer.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            // Writes in the same order ReadXmlAttributes reads.
            base.WriteXmlAttributes(writer);
            CustomGrid.WriteXmlAttributes(writer);
        }

        /// <summary>Appends the screen coordinate.</summary>
        /// <param name="node">The node.</param>
        /// <param name="xpct">The x percentage.</param>
        /// <param name="ypct">The y percentage.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void AppendScreenCoord(PropNodeClass node, double xpct, double ypct)
        {
            // Maps the horizontal fraction onto a full circle: xpct 0 gives -π, 0.5 gives 0
            // (cosine 1) and 1 gives π again.
            double angle = (xpct * 2 * Math.PI) - Math.PI;
            // Radius shrinks linearly with height: ypct 0 gives 0.5 (the base) and ypct 1 gives 0
            // (the apex).
            double radiusPct = (1 - ypct) / 2;
            double cosine = Math.Cos(angle);
            float brightness = GetBrightnessFromTrigValue((float)cosine);

            // px is the depth component and py the sideways component; py becomes the screen x.
            double px = radiusPct * cosine;
            double py = radiusPct * Math.Sin(angle);

            // Centres the height around zero, then lifts or lowers each point by its depth times
            // the tilt factor, so the cone appears tipped forward.
            double y = ypct - 0.5 - (px * tilt);

            node.AppendScreenCoord((float)py, (float)y, brightness);
        }

        /// <summary>Initializes the tree panels.</summary>
        /// <param name="isLtoR">if set to <c>true</c> [is l to r].</param>
        /// <param name="nodes">The nodes.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void InitPanelTree(bool isLtoR, PropNodeCollection nodes)
        {
            // Copied into lists so the removals below change only these local copies, not the
            // parameters.
            var tierCount = TierParms.Select(p => p.Value).ToList();
            var tierOffsets = TierOffsets.Select(p => p.Value).ToList();
            // remove any tiers without any lights
            int maxTierIndex = 0;
            // This sums panel counts, not lights; it only serves to detect that at least one tier
            // has panels.
            int totalLights = 0;
            // Zero-count tiers are removed from both lists together so counts and offsets stay
            // paired; the index advances only when a tier is kept, e.g. counts [4, 0, 6] become
            // [4, 6] with offsets shifted to match.
            while (maxTierIndex < tierCount.Count)
            {
                if (tierCount[maxTierIndex] > 0)
                {
                    totalLights += tierCount[maxTierIndex];
                    maxTierIndex++;
                }
                else
                {
                    tierCount.RemoveAt(maxTierIndex);
                    tierOffsets.RemoveAt(maxTierIndex);
                }
            }
            // With no panels or an empty grid, no nodes are added and the buffer size is left
            // unchanged.
            if (totalLights == 0 || CustomGrid.GridArray == null || CustomGrid.Width <= 0 || CustomGrid.Height <= 0 || CustomGrid.GridArray.Length == 0)
            {
                return;
            }

            // Starting at 1 keeps the panel width, and so every tier width, above zero even if
            // every grid row is null.
            int maxPanelWidth = 1;

            // no validation of panel layout, (consistent heights is a pain)
            // gather panels into tiers by vertical row
            int gridHeight = CustomGrid.GridArray.Length;
            // One grid node may fill several cells, so each node key collects the column/row
            // position of every cell holding it.
            Dictionary<ShapeCustomNode, List<SKPointI>> nodeRefs = new Dictionary<ShapeCustomNode, List<SKPointI>>();
            for (int ridx = 0; ridx < gridHeight; ridx++)
            {
                ShapeCustomNode[] thisRow = CustomGrid.GridArray[ridx];
                // Null rows are skipped, but they still count toward gridHeight and so keep their
                // vertical space.
                if (thisRow == null)
                {
                    continue;
                }
                // The widest row sets the panel width used for every panel, so shorter rows leave
                // blank columns at the right.
                if (thisRow.Length > maxPanelWidth)
                {
                    maxPanelWidth = thisRow.Length;
                }

                for (int cidx = 0; cidx < thisRow.Length; cidx++)
                {
                    ShapeCustomNode node = thisRow[cidx];
                    // Cells whose StringAndNodeNum is zero or less are empty and produce no light.
                    if (node.StringAndNodeNum <= 0)
                    {
                        continue;
                    }

                    if (!nodeRefs.TryGetValue(node, out List<SKPointI>? refs))
                    {
                        refs = new List<SKPointI>();
                        nodeRefs.Add(node, refs);
                    }
                    refs.Add(new SKPointI(cidx, ridx));
                }
            }

            // node are referenced in panel left to right, panel has no gaps
            bool isTop = Prop.StartLocation.StartsWith("Top");
            int chanPerNode = Prop.ChannelsPerNode;
            // Sorting by StringAndNodeNum makes each panel emit its nodes in string/node order.
            ShapeCustomNode[] innerNodes = nodeRefs.Keys.OrderBy(n => n.StringAndNodeNum).ToArray();
            // The list is nonempty here because a nonzero total means at least one tier was kept.
            int maxPanelCount = tierCount.Max();
            // The buffer is as wide as the busiest tier and one grid height per tier tall, e.g. 8
            // panels of width 4 over 3 tiers of height 5 give 32 by 15.
            int width = maxPanelCount * maxPanelWidth;
            int height = tierCount.Count * CustomGrid.Height;
            float coneTruncate = ConeTruncate(ParmInfo[0].Value);
            tilt = CalcTiltFactor(ParmInfo[1].Value);
            // Each panel takes a block of string numbers as large as the grid's string list.
            int nodeInc = CustomGrid.NodesPerString.Count;
            int stringOff = 0;
            for (int tIdx = 0; tIdx < tierCount.Count; tIdx++)
            {
                // starting location it relative to world and grid cannot be rotated
                // map tiers from top or bottom
                int ty = isTop ? tIdx : tierCount.Count - 1 - tIdx;
                int curTierCount = tierCount[ty];
                int curTierOff = tierOffsets[ty];
                int tierWidth = curTierCount * maxPanelWidth;
                if (tierWidth <= 0)
                {
                    continue;
                }

                // make offset positive
                while (curTierOff < 0)
                {
                    curTierOff += tierWidth;
                }

                // The top row of tier ty's band, counted from the buffer bottom; grid row 0 lands
                // here, e.g. with 2 tiers of height 5 tier 0 uses rows 9 down to 5 and tier 1 rows
                // 4 down to 0.
                int gridOffY = height - 1 - (gridHeight * ty);
                // Stretches narrower tiers across the full buffer width, e.g. 4 panels in a buffer
                // built for 8 gives a scale of 2.
                float wScale = (float)maxPanelCount / curTierCount;
                for (int panelIdx = 0; panelIdx < curTierCount; panelIdx++)
                {
                    // allow tiers to start either left or right of back regardless of location
                    int panelIdx2 = isLtoR ? panelIdx : curTierCount - 1 - panelIdx;
                    int panelX = panelIdx2 * maxPanelWidth;
                    PropNodeClass? propNode = null;
                    if (!Prop.IsRgbPixels)
                    {
                        // Non-RGB lights get one node per panel, placed at the scaled panel index
                        // and counted upward from the bottom tier, and every cell of the panel
                        // draws on that node.
                        float bufferX = panelIdx2 * wScale;
                        // for individual lights, we'll add them to a string from top to bottom, or 'upwards'
                        propNode = new PropNodeClass(stringOff, chanPerNode, (int)bufferX, tierCount.Count - 1 - ty);
                        propNode.SetNodeChannels(0, Prop.ChannelInfo!);
                        nodes.AddNode(propNode);
                    }
                    foreach (var node in innerNodes)
                    {
                        var nodeRef = nodeRefs[node];
                        // panels often have multiple column entries for a node toto cause a horizontal offset
                        if (Prop.IsRgbPixels)
                        {
                            // RGB pixels get one node per grid node per panel, placed by the
                            // node's first cell after the tier offset wraps it and the tier is
                            // stretched.
                            float bufferX = ((panelX + nodeRef[0].X + curTierOff) % tierWidth) * wScale;
                            propNode = new PropNodeClass(stringOff + node.StringNum, chanPerNode, (int)bufferX, gridOffY - nodeRef[0].Y);
                            propNode.SetNodeChannels(node.NodeNum, Prop.ChannelInfo!);
                            nodes.AddNode(propNode);
                        }

                        // Every cell the node fills adds another screen point to the same node, so
                        // a node spanning several columns appears as several lights.
                        foreach (SKPointI refPoint in nodeRef)
                        {
                            // The cell's column within the tier, offset and wrapped, as a fraction
                            // around the circle, e.g. panelX 8, column 3 and offset 2 in a tier 12
                            // wide give 13 mod 12 = 1, so 1/12.
                            double xpct = (((panelX + refPoint.X + curTierOff) % tierWidth) / (double)tierWidth);
                            // The cell centre (+0.5) as a fraction of buffer height, scaled by the
                            // truncation factor from parameter 0.
                            double ypct = (gridOffY - refPoint.Y + 0.5) / height * coneTruncate;
                            AppendScreenCoord(propNode!, xpct, ypct);
                        }
                    }
                    // The next panel starts its strings after this panel's block.
                    stringOff += nodeInc;
                }
            }
            // The buffer size is set only after a successful layout, from the tier and grid
            // dimensions computed above.
            SetBufferSize(width, height);
            nodes.SortNodesByBrightness();
        }
    }
}
