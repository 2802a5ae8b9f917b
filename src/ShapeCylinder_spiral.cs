/*
 * Wraps each string of a cylinder prop as a helix. All strings share the same pitch and turn
 * count, and each string starts rotated a further 360/stringCount degrees from the previous one.
 * Lights step down in angle and up in height together. Every string gets its own buffer column,
 * and at the end the node list is reordered by brightness.
 */
using System;
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeCylinder_spiral : ShapeSpiral
    {
        public ShapeCylinder_spiral(PropClass prop) : base(prop)
        {
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void InitSpiral(bool isLtoR, int degreeOffsetFromBack, PropNodeCollection nodes)
        {
            int stringCount = StringCount.Value;
            int strLen = LightsPerString.Value;
            int channelsPerNode = Prop.ChannelsPerNode;
            // RGB pixels get one node per light; otherwise the whole string is a single node
            // holding strLen screen points.
            int rgbSegsPerString = Prop.IsRgbPixels ? strLen : 1;
            int rgbNodesPerString = strLen / rgbSegsPerString;
            float tiltFactor = CalcTiltFactor(ForwardTilt.Value);

            var objSize = DefaultSize;
            double angle = ((double)Revolutions.Value / Revolutions.FactorOfTen) * Radians360;
            // The total turn is split over strLen - 1 gaps, so the first and last lights span the
            // full angle. A single light avoids division by zero. Example: Value/FactorOfTen of
            // 1.5 with strLen 4 gives 3π / 3 = π per step.
            double deltaAngle = strLen > 1 ? angle / (strLen - 1) : angle;
            float yStart = -objSize.Height / 2;
            float deltaY = strLen > 1 ? objSize.Height / (strLen - 1) : objSize.Height;
            var angleStart = Degrees2Radians(degreeOffsetFromBack);
            var direction = isLtoR ? 1 : -1;
            var deltaAngle2 = direction * Radians360 / stringCount;
            // Adding stringCount keeps str positive when direction is -1 and str is decremented
            // before the modulo. Example: 8 strings with a 90 degree offset gives 10 (column 2).
            // Starting effects on the left adds 6, giving 16 (column 0).
            int str = stringCount + degreeOffsetFromBack * stringCount / 360;
            if (EffectsStartOnLeft) str += stringCount * 3 / 4;
            SetBufferSize(stringCount, rgbSegsPerString);


            for (int s = 0; s < stringCount; s++)
            {
                var angle1 = angleStart;
                float yPct = yStart;
                for (int pixel = 0; pixel < rgbSegsPerString; pixel++)
                {
                    var node = new PropNodeClass(s, channelsPerNode, str % stringCount, pixel);
                    node.SetNodeChannels(pixel, Prop.ChannelInfo);
                    nodes.AddNode(node, -1);
                    for (int n = 0; n < rgbNodesPerString; n++)
                    {
                        // The negated cosine is near 1 for lights facing the viewer and drives
                        // their brightness. The same value shifts Y by the tilt.
                        var cos = -(float)Math.Cos(angle1);
                        float cos2 = 0.5f * cos;
                        float sin = -0.5f * (float)Math.Sin(angle1);
                        var brightness = GetBrightnessFromTrigValue(cos);
                        node.AppendScreenCoord(sin, yPct - cos2 * tiltFactor, brightness);

                        angle1 -= deltaAngle;
                        yPct += deltaY;
                    }
                }
                str += direction;
                angleStart += deltaAngle2;
            }
            nodes.SortNodesByBrightness();
        }
    }
}
