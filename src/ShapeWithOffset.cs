using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
///     Base for all shape types that rotate or scale.
/// </summary>
public abstract class ShapeWithOffset : ShapeBase, IShapeWithOffset
{
    // cache the rotation sine and cosine
    private double rotationRadians;
    /// <summary>
    /// Held in a field so the constructor can skip the 0.001 floor on the property setter.
    /// </summary>
    private float scaleX;

    private float scaleY;

    protected ShapeWithOffset(PropClass prop) : base(prop)
    {
        Radians = 0.0D;
        OffsetX = 0;
        OffsetY = 0;
        scaleX = 1;
        scaleY = 1;
    }

    public float OffsetX { get; private set; }

    public float OffsetY { get; private set; }

    /// <summary>
    /// Sine and cosine are refreshed on every set, so RotateAndScale never recomputes them.
    /// </summary>
    public double Radians
    {
        get => rotationRadians;
        private set
        {
            rotationRadians = value;
            RotationSine = Math.Sin(value);
            RotationCosine = Math.Cos(value);
        }
    }

    public double RotationCosine { get; private set; }

    public double RotationSine { get; private set; }

    public float ScaleX
    {
        get => scaleX;
        // The 0.001 floor stops the shape collapsing to zero or flipping through a negative scale.
        protected set => scaleX = Math.Max(0.001F, value);
    }

    public float ScaleY
    {
        get => scaleY;
        protected set => scaleY = Math.Max(0.001F, value);
    }

    /// <summary>
    ///     Move the base Point by offsetX offsetY.
    /// </summary>
    /// <param name="dx"></param>
    /// <param name="dy"></param>
    public override void MoveBy(float dx, float dy)
    {
        OffsetX += dx;
        OffsetY += dy;

        Prop.UpdateScreenCoordinates(Prop.NodeList);
    }

    /// <summary>
    ///     Change the rotation by a given angle (in radians) around the given point.
    /// </summary>
    /// <param name="centerX">The center point or pivot</param>
    /// <param name="centerY">Center Y point</param>
    /// <param name="deltaRadians">amount to rotate by, in radians</param>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void RotateBy(double centerX, double centerY, double deltaRadians)
    {
        // Rotates the offset around the pivot, so the shape orbits the center as well as turning.
        var newX = centerX + (OffsetX - centerX) * Math.Cos(deltaRadians) -
                   (OffsetY - centerY) * Math.Sin(deltaRadians);
        var newY = centerY + (OffsetX - centerX) * Math.Sin(deltaRadians) +
                   (OffsetY - centerY) * Math.Cos(deltaRadians);
        OffsetX = (float)newX;
        OffsetY = (float)newY;

        Radians += deltaRadians;

        Prop.UpdateScreenCoordinates(Prop.NodeList);
    }

    /// <summary>
    ///     Scale all the points by the given ratios, using the center as a fixed point.
    /// </summary>
    /// <param name="centerX">center point to scale outward or inward</param>
    /// <param name="centerY">other center point</param>
    /// <param name="ratioX">amount to scale in the X direction</param>
    /// <param name="ratioY">amount to scale in the Y direction</param>
    public override void ScaleBy(double centerX, double centerY, double ratioX, double ratioY)
    {
        // The setters keep the 0.001 floor, so a ratio of 0 or below cannot collapse the shape.
        ScaleX = (float)(scaleX * ratioX);
        ScaleY = (float)(scaleY * ratioY);

        var ptX = OffsetX - centerX;
        var ptY = OffsetY - centerY;
        OffsetX = (float)(ptX * ratioX + centerX);
        OffsetY = (float)(ptY * ratioY + centerY);

        Prop.UpdateScreenCoordinates(Prop.NodeList);
    }

    /// <summary>
    ///     A point is multiplied by ScaleX and ScaleY
    ///     Then rotated by Radians.
    ///     then has the shape's offset added.
    /// </summary>
    /// <param name="basePt">initial base coordinates to be rotated, then offset.</param>
    /// <returns></returns>
    public SKPoint RotateAndScale(SKPoint basePt)
    {
        // first scale the coordinates
        // the rotation radians, sine, cosine, and offsets were previously stored. 

        var scaleResultX = basePt.X * ScaleX;
        var scaleResultY = basePt.Y * ScaleY;

        // then rotate: xr = xs * cos θ - yd sin θ,  yr = yd * cos θ + xs * sin θ

        var rotateResultX = scaleResultX * RotationCosine - scaleResultY * RotationSine;
        var rotateResultY = scaleResultY * RotationCosine + scaleResultX * RotationSine;

        // and return the new base ScreenCoordinates

        return new SKPoint((float)(OffsetX + rotateResultX), (float)(OffsetY + rotateResultY));
    }

    /// <summary>
    ///     Scale and rotate the base.
    /// </summary>
    /// <param name="basePt"></param>
    /// <returns></returns>
    protected override SKPoint ConvertBaseToScreen(SKPoint basePt)
    {
        return RotateAndScale(basePt);
    }

    protected override void WriteXmlAttributes(XmlWriter writer)
    {
        writer.WriteAttributeString("OffsetX", OffsetX.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("OffsetY", OffsetY.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("ScaleX", ScaleX.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("ScaleY", ScaleY.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("Radians", Radians.ToString(CultureInfo.InvariantCulture));
    }

    protected override void ReadXmlAttributes(XmlReader reader)
    {
        // The lowercase attribute names are also read; a missing or unparsable value keeps the
        // current one.
        var attr = reader.GetAttribute("OffsetX") ?? reader.GetAttribute("offsetX");
        if (!string.IsNullOrEmpty(attr) &&
            float.TryParse(attr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var value))
            OffsetX = value;

        attr = reader.GetAttribute("OffsetY") ?? reader.GetAttribute("offsetY");
        if (!string.IsNullOrEmpty(attr) &&
            float.TryParse(attr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out value))
            OffsetY = value;

        attr = reader.GetAttribute("ScaleX");
        if (!string.IsNullOrEmpty(attr) &&
            float.TryParse(attr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out value))
            ScaleX = value;

        attr = reader.GetAttribute("ScaleY");
        if (!string.IsNullOrEmpty(attr) &&
            float.TryParse(attr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out value))
            ScaleY = value;

        attr = reader.GetAttribute("Radians");
        if (!string.IsNullOrEmpty(attr) &&
            double.TryParse(attr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var dValue))
            Radians = dValue;
    }
}
