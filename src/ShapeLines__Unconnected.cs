/*
 * Lays out a prop as separate straight segments, each defined by its own pair of freeform points,
 * and spreads a set total of nodes evenly along their combined length. The first parameter sets
 * the segment count, which LinePointsRequired doubles into the point count used by both InitShape
 * and MinLinePoints. The second parameter sets the node total, which UpdateNodesPerString reports
 * as a single string. UpdateScreenCoordinates sums the segment lengths, derives one spacing and
 * passes each point pair to DrawLine with shared remaining-distance and node-index state, so the
 * spacing carries on from one segment to the next across the gaps.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Reflection;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeLines__Unconnected : ShapeFreeform
    {
        /// <summary>
        /// Every method below reads these by index: 0 is the segment count (1..500, default 1) and
        /// 1 is the node total (1..1000, default 50).
        /// </summary>
        private readonly ShapeBase.ShapeParameter[] parmInfo = new ShapeBase.ShapeParameter[]
        {
            new ShapeBase.ShapeParameter(1, 500, 1, _ => "# of segments"),
            new ShapeBase.ShapeParameter(1, 1000, 50, shape => $"{shape.NumberLabel}{shape.NodeLabel} total")
        };

        public ShapeLines__Unconnected(PropClass prop) : base(prop)
        {
        }

        public override string[] StartLocations
        {
            get
            {
                // Only RGB strings offer a choice of direction; every other string type gets the
                // not-applicable list.
                return Prop.StringType != PropStringType.RGB ?
                    ShapeBase.StartLocationsNA : ShapeBase.StartLocationsLeftRightBottomTop;
            }
        }

        /// <summary>
        /// At the minimum of one segment this is 2 points.
        /// </summary>
        public override int MinLinePoints => LinePointsRequired(parmInfo[0].Minimum);

        public override string VertexName => "segment";

        protected override ShapeParameter[] ParmInfo => parmInfo;

        internal override void UpdateNodesPerString()
        {
            UpdateNodesPerString(1, ParmInfo[1].Value);
        }

        public override void PaintShapeDiagram(SKCanvas g, int wi, int ht)
        {
            // Draw the segments
            using SKPaint p = new();
            p.Color = SKColors.Black;
            p.StrokeWidth = 0;
            p.Style = SKPaintStyle.Stroke;

            float halfWidth = wi / 2.0f, halfHeight = ht / 2.0f;
            // The preview is capped at 18 segments (36 points). Example: 3 segments give 6 points
            // and steps of wi/5, and steps 0, 2 and 4 are drawn; step 5 would pass the right edge,
            // but it is odd and so is never drawn.
            int pointCount = LinePointsRequired(Math.Min(18, ParmInfo[0].Value));
            // A start location that matches none of these cases draws no segments, but
            // DrawStdStart below still runs.
            switch (Prop.StartLocation)
            {
                case "n/a":
                case "Left":
                case "Right":
                {
                    // The width is cut into pointCount-1 steps and only every other step is
                    // drawn, which leaves gaps between segments. With 2 points the whole width is
                    // one drawn step.
                    float wstep = wi / (float)(pointCount - 1), x0 = 0, x1;
                    for (int lx = 0; lx < pointCount; lx++)
                    {
                        x1 = x0 + wstep;
                        if (lx % 2 == 0)
                        {
                            g.DrawLine(x0, halfHeight, x1, halfHeight, p);
                        }

                        x0 = x1;
                    }
                    break;
                }
                case "Top":
                case "Bottom":
                {
                    // Same stepping as the horizontal case, laid down the height along the
                    // horizontal centre line.
                    float hstep = ht / (float)(pointCount - 1), y0 = 0, y1;
                    for (int ly = 0; ly < pointCount; ly++)
                    {
                        y1 = y0 + hstep;
                        if (ly % 2 == 0)
                        {
                            g.DrawLine(halfWidth, y0, halfWidth, y1, p);
                        }

                        y0 = y1;
                    }
                    break;
                }
            }

            DrawStdStart(g, wi, ht);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitShape(PropNodeCollection nodes)
        {
            InitLines(LinePointsRequired(ParmInfo[0].Value), ParmInfo[1].Value, nodes);
        }

        protected override void UpdateScreenCoordinates(IReadOnlyList<PropNodeClass> nodes)
        {
            // Points are read in pairs (0,1), (2,3) and so on. With an odd point count the loop
            // stops before the last point, which is never paired.
            int lastIndex = FreeformPointsProtected.Count - 1;

            // Only the lengths inside the segments are summed, so the gaps between segments take
            // no share of the spacing.
            double lineLength = 0;
            for (int index = 0; index < lastIndex; index += 2)
            {
                lineLength += SKPoint.Distance(FreeformPointsProtected[index], FreeformPointsProtected[index + 1]);
            }

            // n nodes span n-1 intervals, so the step is length/(n-1), made slightly shorter by
            // 0.99999 so that n-1 steps total just under the full length. Example: a length of 100
            // with 50 nodes gives about 2.0408. With a total of 1 or less, the step is longer than
            // the whole length.
            double step = ParmInfo[1].Value <= 1 ? lineLength + 1 : lineLength / (ParmInfo[1].Value - 1) * .99999;
            double remaining = 0;
            int nodeIndex = 0;
            for (int index = 0; index < lastIndex; index += 2)
            {
                // remaining and nodeIndex are passed by ref, so each segment continues the spacing
                // and the node numbering where the previous one stopped.
                DrawLine(nodes, FreeformPointsProtected[index], FreeformPointsProtected[index + 1], step, ref remaining, ref nodeIndex);
            }

            Prop.UpdateScreenCoordinates(nodes);
        }

        private static int LinePointsRequired(int numSegments) => numSegments * 2;

        /// <summary>
        /// Freeform points are already screen coordinates, so they are returned unchanged.
        /// </summary>
        protected override SKPoint ConvertBaseToScreen(SKPoint basePt) => basePt;
    }
}
