using System;
using System.Reflection;

using SkiaSharp;

namespace ZenriVel.Preview
{
    /// <summary>Shape data for 360 degree 8 string spirals.</summary>
    /// <seealso cref="ShapeSpiral" />
    public class ShapeTree_360_spiral : ShapeSpiral
    {
        /// <summary>The adjustment r.</summary>
        private double adjr;

        /// <summary>The adjustment c.</summary>
        private double adjc;

        /// <summary>The y bottom of spiral.</summary>
        private double baseY;

        /// <summary>The base radius of spiral.</summary>
        private double baseRadius;

        /// <summary>The current point x</summary>
        private double spiralX;

        /// <summary>The current point y.</summary>
        private double spiralY;

        /// <summary>The current point z.</summary>
        private double spiralZ;

        /// <summary>The spacing between lights.</summary>
        private double lightSpacing;

        /// <summary>The direction of the spiral.</summary>
        private double spiralDirection;

        /// <summary>Initializes a new instance of the <see cref="ShapeTree_360_spiral" /> class.</summary>
        /// <param name="prop">The property.</param>
        public ShapeTree_360_spiral(PropClass? prop)
            : base(prop)
        {
        }

        /// <summary>Does the calculations for the spiral layout.</summary>
        /// <param name="isLtoR">True if the start location ends in CCW, which runs left to right across the front.</param>
        /// <param name="degreeOffsetFromBack">Mounting angle; guess 180 for arches.</param>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitSpiral(bool isLtoR, int degreeOffsetFromBack, PropNodeCollection nodes)
        {
            // Each strand is one spiral arm around the tree; for pixels each arm is one node with
            // one child per light.
            int strandCount = StringCount.Value;
            int nodesPerString = LightsPerString.Value;
            int channelCnt = Prop.ChannelsPerNode;
            // Non-pixel strands become a single node, and the inner loop then appends every light
            // of the strand to it.
            int childCount = Prop.IsRgbPixels ? nodesPerString : 1;
            int pointsPerNode = nodesPerString / childCount;
            float tiltFactor = CalcTiltFactor(ForwardTilt.Value);

            // find the spiral size
            SKSize defaultSize = DefaultSize;
            baseY = -defaultSize.Height / 2;
            double spiralRate = Revolutions.Value / (double)Revolutions.FactorOfTen;
            double spiralRad = spiralRate * Radians360;
            // Height per radian of rotation: the full height is covered over the total spiral
            // angle.
            adjc = defaultSize.Height / spiralRad; // adjustment for y
            baseRadius = defaultSize.Width / 2;
            // Radius lost per radian, so the radius falls from baseRadius at the bottom to zero at
            // the top.
            adjr = baseRadius / spiralRad;

            // effective spiral segment length constants
            double pt = adjc * adjc + adjr * adjr;
            double pt2 = Math.Sqrt(pt);
            // Arc length of the cone spiral; the light spacing is derived from it so lights are
            // evenly spread along the curve.
            double length = (pt2 * spiralRad / 2) * Math.Sqrt(1 + (baseRadius * baseRadius) / pt);
            double integralc = (pt / (2 * adjr)) * Arcsinh(baseRadius / pt2);
            double totalLength = Math.Abs(length + integralc);
            // n lights have n - 1 gaps; a single light uses the whole length to avoid dividing by
            // zero.
            lightSpacing = nodesPerString > 1 ? totalLength / (nodesPerString - 1) : totalLength;
            double crcSpace = nodesPerString > 1 ? spiralRad / (nodesPerString - 1) : spiralRad;

            // rotation offset
            spiralDirection = Math.Sign(spiralRate);
            int direction = isLtoR ? 1 : -1;
            double curOffsetRadians = (Math.PI * 1.5) - Degrees2Radians(degreeOffsetFromBack);
            double hadv = -(direction * Radians360 / strandCount);
            // Adding strandCount keeps the index positive before the modulo; e.g. 8 strands at 90
            // degrees gives 8 + 2 = 10, column 2.
            int pidx = strandCount + (degreeOffsetFromBack * strandCount / 360);

            if (EffectsStartOnLeft)
            {
                // this is more effective way of offsetting / rotating effects instead of degreeOffsetFromBack
                pidx += (strandCount * 3 / 4);
            }

            SetBufferSize(strandCount, childCount);
            for (int strand = 0; strand < strandCount; ++strand)
            {
                double t = 0;
                // Seeds the current point at the base for each strand, since CalcNextPoint
                // measures spacing from it.
                CalcSpiral(t, curOffsetRadians, out spiralX, out spiralY, out spiralZ);

                for (int curChild = 0; curChild < childCount; curChild++)
                {
                    PropNodeClass node = new PropNodeClass(strand, channelCnt, pidx % strandCount, curChild);
                    node.SetNodeChannels(curChild, Prop.ChannelInfo!);
                    nodes.AddNode(node);

                    for (int pick = 0; pick < pointsPerNode; pick++)
                    {
                        // Forward tilt lowers lights by their depth y, as in the other tree
                        // shapes.
                        double screenY = spiralZ - (spiralY * tiltFactor);
                        float brightness = GetBrightnessFromTrigValue((float)Math.Sin(t + curOffsetRadians));
                        node.AppendScreenCoord((float)spiralX, (float)screenY, brightness);

                        // crcSpace is only a first guess; CalcNextPoint corrects t until the
                        // straight distance matches lightSpacing.
                        t = CalcNextPoint(t + crcSpace, curOffsetRadians);
                    }
                }

                pidx += direction;
                curOffsetRadians += hadv;
            }
            nodes.SortNodesByBrightness();
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private double CalcNextPoint(double t, double offsetRadians)
        {
            bool done = false;
            int iter = 0;
            do
            {
                CalcSpiral(t, offsetRadians, out double nextX, out double nextY, out double nextZ);
                double dx = nextX - spiralX;
                double dy = nextY - spiralY;
                double dz = nextZ - spiralZ;
                // Relative error of the chord against the target spacing; positive means the step
                // was too long.
                double err = (Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz)) - lightSpacing) / lightSpacing;
                // if error is < .0001 of light spacing, or trying for 20+ iterations, we're good - else adjust up/down one half the calculated increment
                if (Math.Abs(err) < 0.0001 || iter > 20)
                {
                    done = true;
                    spiralX = nextX;
                    spiralY = nextY;
                    spiralZ = nextZ;
                }
                else
                {
                    // Halving the correction damps overshoot; the spiral direction keeps the step
                    // sign correct for reversed spirals.
                    t -= spiralDirection * (lightSpacing * err / 2);
                    ++iter;
                }
            }
            while (!done);
            return t;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        private void CalcSpiral(double t, double offsetRadians, out double x, out double y, out double z)
        {
            // Height rises linearly with t from the base, while the radius shrinks linearly.
            z = (t * adjc) + baseY;
            double radius = baseRadius - (t * adjr);
            double u = t + offsetRadians;
            x = radius * Math.Cos(u);
            y = radius * Math.Sin(u);
        }
    }
}
