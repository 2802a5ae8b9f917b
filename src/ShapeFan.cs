/*
 * Builds a fan prop: each fold of each string is a ray from the bottom-centre hub, and the rays
 * are spread evenly across a half circle. A light sits at a distance along its ray, and X =
 * -dist/2·cos and Y = dist·sin - 0.5 map the half circle into the unit box. RGB pixels make one
 * node per light, while plain lights make one node per string that zigzags in and out across the
 * string's folds. Loading XML replaces any start location not in the list.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeFan : ShapeMatrix
    {
        private const float DefaultHeight = 0.5f;
        public ShapeFan(PropClass prop) : base(prop)
        {
            ScaleY = DefaultHeight;
            ParmInfo = new ShapeParameter[] { StringCount, LightsPerString, FoldCount, Alternate };
        }

        // Arc on ground contains the lights, thus start location is not parallel to the matrix sides
        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        public bool IsLeftToRight
        {
            get
            {
                var startLocation = Prop.StartLocation;
                // Among the four listed start locations, only the two CW ones count as left to
                // right.
                return startLocation.EndsWith("Left") || startLocation.EndsWith("-CW");
            }
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        public bool IsTopToBottom => Prop.StartLocation.Contains("Outside");

        public override string[] StartLocations => startLocations;
        private readonly string[] startLocations = new[] { "Bottom-Inside-CW", "Bottom-Inside-CCW", "Bottom-Outside-CW", "Bottom-Outside-CCW" };

        public override SKSize DefaultSize => new(1, DefaultHeight);

        protected override ShapeParameter[] ParmInfo { get; }


        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void InitShape(PropNodeCollection nodes)
        {
            // Zero strings add no nodes and leave the buffer size unset.
            if (StringCount.Value < 1) return;


            bool isAlternating = Alternate.Value == 1;
            int foldsPerString = FoldCount.Value + 1;
            int elements = StringCount.Value * foldsPerString;
            // Integer division drops lights that don't fill a whole fold. Example: 50 lights with
            // FoldCount 2 gives foldsPerString 3, segmentCount 16 and strLen 48.
            int segmentCount = LightsPerString.Value / foldsPerString; // number of pixel bulbs in each fold (if RGB) otherwise lights per fold
            int strLen = segmentCount * foldsPerString;
            int channelsPerNode = Prop.ChannelsPerNode;
            var isLeftToRight = IsLeftToRight;

            if (Prop.IsRgbPixels)
            {
                // Folds whose index parity equals reverseCheck run from the outer end inward. For
                // Outside starts, fold 0 is reversed, so the first light sits farthest from the
                // hub.
                int reverseCheck = IsTopToBottom ? 0 : 1;
                SetBufferSize(elements, segmentCount);
                for (int f = 0; f < elements; f++)
                {
                    int str = f / foldsPerString;
                    int foldIndex = f % foldsPerString;
                    // Right-to-left starts mirror the element order, which also mirrors the ray
                    // angle below.
                    int el = isLeftToRight ? f : elements - f - 1;
                    for (int i = 0; i < segmentCount; i++)
                    {
                        int segmentIndex = foldIndex % 2 == reverseCheck ? segmentCount - i - 1 : i;
                        float distLength = (segmentIndex + 0.5f) / segmentCount;
                        int nodeNum = foldIndex * segmentCount + i;
                        var node = new PropNodeClass(str, channelsPerNode, el, segmentIndex);
                        nodes.SetChannelsAndAdd(node, nodeNum, Prop.ChannelInfo, strLen, isAlternating);
                        // The half-step offset keeps rays off the ground line. Example: with 4
                        // elements, el 0 is at π/8 and el 3 at 7π/8, so el 0 lands on the left
                        // (negative X).
                        var angle = Math.PI * (0.5 + el) / elements;
                        var x1 = -distLength / 2f * (float)Math.Cos(angle);
                        // Subtracting 0.5 puts the hub on the bottom edge; a full-length ray
                        // straight up reaches Y 0.5.
                        var y1 = distLength * (float)Math.Sin(angle) - 0.5f;
                        node.AppendScreenCoord(x1, y1);
                    }
                }
                return;
            }

            // RGB Pixels not checked, matrix w/ folds is uncommon w/ traditional lights
            SetBufferSize(StringCount.Value, 1);
            // f1 is the ray index and is not reset per string. Each string uses exactly
            // foldsPerString rays, because strLen is a whole number of folds.
            int f1 = 0;
            for (int str = 0; str < StringCount.Value; str++)
            {
                int i = 0; // zigzag on the small strings
                int inc = 1;
                int el = isLeftToRight ? str : StringCount.Value - str - 1;
                var node = new PropNodeClass(str, channelsPerNode, el, 0);
                node.SetNodeChannels(0, Prop.ChannelInfo);
                nodes.AddNode(node, -1);
                for (int j = 0; j < strLen; j++)
                {
                    // i bounces between 0 and segmentCount - 1. When it overshoots, the step
                    // reverses, i steps back and the next ray begins. Example: segmentCount 3
                    // gives 0,1,2 on one ray, then 2,1,0 on the next.
                    float distLength = (i + 0.5f) / segmentCount;
                    var strIdx = isLeftToRight ? f1 : elements - f1 - 1;
                    var angle = Math.PI * (0.5 + strIdx) / elements;
                    var x1 = -distLength / 2f * (float)Math.Cos(angle);
                    var y1 = distLength * (float)Math.Sin(angle) - 0.5f;
                    node.AppendScreenCoord(x1, y1);
                    i += inc;
                    if (i < 0 || i >= segmentCount)
                    {
                        inc = -inc;
                        i += inc;
                        f1 += 1;
                    }
                }
            }
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        public override void PaintShapeDiagram(SKCanvas g, int width, int height)
        {
            // The diagram takes its folds and direction from the same properties InitShape uses.
            DrawVerticalMatrix(g, width, height, StringCount.Value, FoldCount.Value, IsLeftToRight, IsTopToBottom);
        }


        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);

            // The old start locations (pre v5.3) are invalid, so update the property
            string oldLocation = Prop.StartLocation;
            // Start locations outside the list are mapped: those beginning with "Right" or
            // containing "Inside-CCW" become CCW, and all others become CW.
            if (startLocations.Any(sl => sl == oldLocation)) return; // Not an old location
            if (oldLocation.StartsWith("Right") || oldLocation.Contains("Inside-CCW"))
                Prop.StartLocation = "Bottom-Inside-CCW";
            else
                Prop.StartLocation = "Bottom-Inside-CW"; // Left or Inside-CW
        }
    }
}
