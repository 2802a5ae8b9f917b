/*
 * Models a firestick as a vertical line of sections. The first parameter sets the section count
 * and the second sets the lights per section, and every method reads them by position. InitShape
 * makes the nodes, gives them a one-column buffer ordered from the start end, and spaces every
 * light evenly from Y -0.5 to 0.5. The diagram draws the sections as short vertical dashes.
 */
using System;
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeFirestick : ShapeWithOffset
    {
        private readonly ShapeParameter[] parmInfo =
        {
            new(1, 50, 1, shape => "# of Sections"), // min must be positive
            new(1, 1000, 50, shape => shape.NumberLabel+shape.NodeLabel+" per Section"),
        };

        public ShapeFirestick(PropClass prop) : base(prop)
        {
        }

        public override string[] StartLocations => StartLocationsBottomTop;

        protected override ShapeParameter[] ParmInfo => parmInfo;

        internal override void UpdateNodesPerString()
        {
            UpdateNodesPerString(ParmInfo[0].Value, ParmInfo[1].Value);
        }


        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
        {
            using var linePaint = CreateDiagramLinePaint(3);
            // The diagram draws at most 12 sections, however many are configured.
            int sections = Math.Min(12, ParmInfo[0].Value);
            float wo = (float)wi * 0 / sections;
            float ho = (float)ht * 1 / sections;
            // Because wo is 0, each dash is vertical at the horizontal centre. With several
            // sections, each dash covers 90% of its step to leave a gap. Example: ht 120 with 4
            // sections gives 30-pixel steps and 27-pixel dashes.
            float wi2 = sections == 1 ? wo : wo * 0.9f;
            float ht2 = sections == 1 ? ho : ho * 0.9f;
            float w = wi / 2f;
            float h = 0 / 2f;
            for(int i = 0; w < wi && h < ht && i < sections; i++)
            {
                g.DrawLine(w, h, w + wi2, h + ht2, linePaint);
                w += wo;
                h += ho;
            }

            DrawStdStart(g, wi, ht);
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void InitShape(PropNodeCollection nodes)
        {
            // A non-positive section count creates no nodes.
            if (ParmInfo[0].Value < 1) return;

            // coordsPerNode is how many screen points each node receives. The inner loop below
            // uses that many light positions per node.
            int coordsPerNode = nodes.CreateNodes(ParmInfo[0].Value, ParmInfo[1].Value, Prop.ChannelsPerNode, Prop.IsRgbPixels, Prop.ChannelInfo);
            int nodeCount = nodes.Nodes.Count;
            SetBufferSize(1, nodeCount);
            // lightCount counts every light, so Y positions are spaced evenly per light rather than
            // per node.
            int lightCount = ParmInfo[0].Value * ParmInfo[1].Value;
            bool fromBottom = Prop.StartLocation.StartsWith("Bottom");
            // Top starts walk the light index down from the last light, so the first node ends up
            // highest.
            int lightIndex = fromBottom ? 0 : lightCount - 1;
            int lightStep = fromBottom ? 1 : -1;
            for (int i = 0; i < nodeCount; i++)
            {
                nodes.Nodes[i].UpdateBufferPoint(0, fromBottom ? i : nodeCount - i - 1);
                for (int n = 0; n < coordsPerNode; n++)
                {
                    // Example: 3 lights give -0.5, 0 and 0.5. A lone light is centred at 0, which
                    // also avoids dividing by zero.
                    float yPct = lightCount == 1 ? 0 : ((float)lightIndex / (lightCount - 1)) - 0.5f;
                    nodes.Nodes[i].AppendScreenCoord(0, yPct);
                    lightIndex += lightStep;
                }
            }
        }
    } // class ShapeFirestick
} // namespace
