/*
 * Builds a snowflake prop by repeating one user-drawn spoke, the CustomGrid, a set number of times
 * around a circle. Grid columns become angles and grid rows become radii: row 0 lies on the outer
 * edge at 0.5, and later rows move inward towards the inner radius. The start location decides
 * clockwise or counter-clockwise order. RGB props get one node per grid node per spoke; other
 * props get one node per spoke that gathers every lit cell. UpdateNodesPerString repeats the
 * grid's per-string counts once per spoke, and the grid's settings are read and written along with
 * the shape's XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeSnowflake : ShapeWithOffset, IShapeCustom
    {
        /// <summary>
        /// Read by index below: spokes, inner radius, arm spacing, and the angle of the first arm.
        /// </summary>
        private readonly ShapeParameter[] parmInfo = new ShapeParameter[] {
            new(3, 50, 6, _ => "# of spokes"),
            new(1, 50, 1, _ => "Inner radius"),
            new(0, 30, 0, _ => "Arm spacing"),
            new(0, 359, 0, _ => "First arm (degrees)")
        };

        private static readonly string[] SpokesCustomStartLocations = new[] { "Inside-CW", "Inside-CCW" };

        public ShapeSnowflake(PropClass prop) : base(prop)
        {
            CustomGrid = new CustomLayout(this, "Spoke Definition");
        }

        public override string[] StartLocations => SpokesCustomStartLocations;

        public CustomLayout CustomGrid { get; }

        protected override ShapeParameter[] ParmInfo => parmInfo;

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void UpdateNodesPerString()
        {
            int spokeCount = ParmInfo[0].Value;
            // The list is rebuilt from scratch, so calling this again does not duplicate entries.
            NodesPerStringList.Clear();
            for (int spokeN = 0; spokeN < spokeCount; ++spokeN)
            {
                NodesPerStringList.AddRange(CustomGrid.NodesPerString);
            }
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            DrawCustomGrid(g, width, height, CustomGrid);
        }

        internal override void InitShape(PropNodeCollection nodes)
        {
            int spokeCount = ParmInfo[0].Value;
            // An empty or missing grid returns before any buffer size or node is set.
            if (spokeCount < 1 || CustomGrid.GridArray is null || CustomGrid.Width <= 0
                || CustomGrid.Height <= 0 || CustomGrid.GridArray.Length == 0)
            {
                return;
            }

            string layout = Prop.StartLocation;
            int channelsPerNode = Prop.ChannelsPerNode;
            bool bClockwise = layout.EndsWith("-CW");
            // Scaled to 0..0.25: 50 (the maximum) gives 0.25 and 1 gives 0.005.
            double radiusStart = .25 * ParmInfo[1].Value / ParmInfo[1].Maximum;
            // Integer arithmetic: a grid 10 wide with spacing 3 gives a 3-column gap, and with
            // spacing 1 it gives 1.
            int gap = CustomGrid.Width * ParmInfo[2].Value / 10; // "spoke gap" on a scale of 0..3
            double radiansStart = Degrees2Radians(ParmInfo[3].Value);

            // Create Spoke Node Dictionary
            Dictionary<ShapeCustomNode, List<SKPointI>> dictNodePoints = new();
            // Collects every cell of each custom node, since one node can cover several cells.
            // Cells with StringAndNodeNum of 0 or less count as empty and are skipped.
            for (int i = 0; i < CustomGrid.GridArray.Length; ++i)
            {
                ShapeCustomNode[] rowNodes = CustomGrid.GridArray[i];
                if (rowNodes is null)
                {
                    continue;
                }

                if (!bClockwise)
                {
                    // For counter-clockwise order each row is reversed, so column j counts from
                    // the other edge.
                    rowNodes = rowNodes.Reverse().ToArray();
                }

                for (int j = 0; j < rowNodes.Length; ++j)
                {
                    ShapeCustomNode node = rowNodes[j];
                    if (node.StringAndNodeNum > 0)
                    {
                        if (!dictNodePoints.TryGetValue(node, out List<SKPointI> pts))
                        {
                            pts = new();
                            dictNodePoints.Add(node, pts);
                        }

                        pts.Add(new SKPointI(j, i));
                    }
                }
            }
            // Nodes are added in StringAndNodeNum order, whatever order their cells were found in.
            ShapeCustomNode[] orderedNodes = dictNodePoints.Keys.OrderBy(n => n.StringAndNodeNum).ToArray();

            int nodesPerString = CustomGrid.NodesPerString.Count;
            int nodeNum = 0;
            // One full turn, with its sign set by the direction; theta moves through it in
            // proportion to the column's share of the total width, spokes plus gaps.
            double direction = bClockwise ? 2 * Math.PI : -2 * Math.PI;
            int gridWidth = spokeCount * CustomGrid.Width;
            int gridHeight = Prop.IsRgbPixels ? CustomGrid.Height : 1;
            int spokeW = CustomGrid.Width + gap;
            int width = spokeCount * spokeW;
            // Grid rows divide the distance from the inner radius out to 0.5.
            double radiusStep = (.5 - radiusStart) / CustomGrid.Height; // ring distance
            SetBufferSize(gridWidth, gridHeight);
            for (int spokeN = 0; spokeN < spokeCount; ++spokeN)
            {
                PropNodeClass node = null;
                if (!Prop.IsRgbPixels)
                {
                    // Non-RGB: one node per spoke, whose buffer column is mirrored for
                    // counter-clockwise order; nodeNum advances by nodesPerString per spoke.
                    int currentSpoke = bClockwise ? spokeN : spokeCount - 1 - spokeN;
                    node = new PropNodeClass(nodeNum, channelsPerNode, currentSpoke, 0);
                    node.SetNodeChannels(0, Prop.ChannelInfo);
                    nodes.AddNode(node);
                }
                int x = spokeN * CustomGrid.Width;
                int xw = spokeN * spokeW;
                foreach (ShapeCustomNode n in orderedNodes)
                {
                    List<SKPointI> pts = dictNodePoints[n];
                    if (Prop.IsRgbPixels)
                    {
                        // RGB: the buffer position comes from the node's first cell only, mirrored
                        // across the full width for counter-clockwise order and flipped vertically
                        // so grid row 0 takes the highest buffer row.
                        int xnew = x + pts[0].X;
                        int xfinal = bClockwise ? xnew : gridWidth - 1 - xnew;
                        node = new PropNodeClass(nodeNum + n.StringNum, channelsPerNode, xfinal, gridHeight - 1 - pts[0].Y);
                        node.SetNodeChannels(n.NodeNum, Prop.ChannelInfo);
                        nodes.AddNode(node);
                    }
                    foreach (SKPointI pt in pts)
                    {
                        // Example with 6 spokes 10 wide and no gap: width is 60, so column 5 of
                        // spoke 1 lies 15/60 of a turn, 90 degrees, past the first arm. Sine gives
                        // x and cosine gives y, so an angle of 0 points along +y.
                        double theta = radiansStart + direction * (xw + pt.X) / width; // angle
                        double radius = radiusStart + (CustomGrid.Height - pt.Y) * radiusStep;
                        float x1 = (float)(radius * Math.Sin(theta));
                        float y1 = (float)(radius * Math.Cos(theta));
                        node.AppendScreenCoord(x1, y1);
                    }
                }

                nodeNum += nodesPerString;
            }
        }

        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);

            // Grid attributes are read right after the base attributes, matching the order in
            // which they are written.
            CustomGrid.ReadXmlAttributes(reader);
        }

        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);

            CustomGrid.WriteXmlAttributes(writer);
        }
    }
}
