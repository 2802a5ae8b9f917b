/*
 * Places a vertical-360 prop's lights on the surface of a sphere, or on a part of it set by the
 * Vertical % parameter, with the shared tilt applied.
 */
using System;
using System.Reflection;

namespace ZenriVel.Preview
{
    public class ShapeSphere : ShapeVertical360
    {
        private double verticalPct;
        private readonly ShapeParameter verticalParm;

        public ShapeSphere(PropClass prop) : base(prop)
        {
            verticalParm = new ShapeParameter(1, 100, 100, _ => "Vertical %");
            // Vertical % sits fourth, between the fold count and the tilt.
            ParmInfo = new ShapeParameter[] { StringCount, LightsPerString, FoldCount, verticalParm, ForwardTilt, Quarters, MotionEffectStart, Alternate };
        }

        [field: Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override ShapeParameter[] ParmInfo { get; }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal override void InitShape(PropNodeCollection nodes)
        {
            string layout = Prop.StartLocation;
            // 1..100 percent becomes a 0.01..1 fraction; it is stored before InitVertical360 runs.
            verticalPct = verticalParm.Value / 100.0;
            InitVertical360(layout.EndsWith("CCW"), ShapeBase.GetAngleOffset360(layout), nodes);
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        protected override void AppendScreenCoord(PropNodeClass node, float ypct)
        {
            // ypct 0..1 maps to an angle from 0 to π·verticalPct; top-to-bottom shifts the range
            // so it ends at π. Example: verticalPct 0.5 from top to bottom gives π/2..π, with y
            // going from 0 to 0.5.
            double yOffset = IsTopToBot ? Math.PI * (1 - verticalPct) : 0;
            double yAngle = Math.PI * ypct * verticalPct + yOffset;
            float r = (float)(0.5 * Math.Sin(yAngle));
            float y = -(float)(0.5 * Math.Cos(yAngle));
            float x1 = r * AngleCosine;
            float z = r * AngleSine;
            // z becomes the horizontal coordinate, and the cosine part x1 is scaled by TiltFactor
            // into the vertical offset.
            node.AppendScreenCoord(z, y - x1 * TiltFactor, StringBrightness);
        }
    }
}
