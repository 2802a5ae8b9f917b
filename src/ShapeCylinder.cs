/*
 * Lays out a vertical cylinder prop. InitShape turns the start location into an angle direction
 * and a starting offset for InitVertical360, and AppendScreenCoord projects each light's angle and
 * height onto the screen.
 */
using SkiaSharp;

namespace ZenriVel.Preview
{
    public class ShapeCylinder : ShapeVertical360
    {
        public ShapeCylinder(PropClass prop) : base(prop)
        {
            ParmInfo = new ShapeParameter[] { StringCount, LightsPerString, FoldCount, ForwardTilt, Quarters, MotionEffectStart, Alternate };
        }

        public override SKSize DefaultSize => new(0.5f, 1); // height is twice the width

        protected override ShapeParameter[] ParmInfo { get; }


        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        internal override void InitShape(PropNodeCollection nodes)
        {
            string loc = Prop.StartLocation;
            bool invertAngle = loc.EndsWith("CCW");
            int angleOffset = ShapeBase.GetAngleOffset360(Prop.StartLocation);
            InitVertical360(invertAngle, angleOffset, nodes);
        }

        [System.Reflection.Obfuscation(Feature = "preset(maximum)", Exclude = false)]
        protected override void AppendScreenCoord(PropNodeClass node, float ypct) // 0<=Ypct<=1
        {
            float ca = 0.5f * AngleCosine;
            float sa = 0.5f * AngleSine;
            node.AppendScreenCoord(sa, ypct - 0.5f - ca * TiltFactor, StringBrightness);
        }
    }
}
