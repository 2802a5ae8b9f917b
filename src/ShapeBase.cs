/*
 * Base class for prop layout shapes, combining numeric shape parameters, XML persistence, node
 * bounds and the shared diagram drawing used by subclasses. Each subclass supplies a ParmInfo
 * array, and every parameter accessor indexes into it, so a value set through one access has to be
 * visible to the next. ReadXml reads the shape's attributes and then walks child elements,
 * assigning each "parm" element to the next parameter slot through a counter that lives on the
 * instance. Diagram typefaces are looked up once per process on first use and shared by all
 * shapes. The drawing helpers create their own paints and fonts and dispose of them before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
/// Shape is the base class for the different kinds of prop layouts.
/// </summary>
public abstract class ShapeBase
{
    #region Internal

    /// <summary>
    /// Holds one integer parameter whose stored value is scaled by its decimal places, so with
    /// DecimalPlaces 2 the factor is 100 and a stored 1250 reads back as 12.50 through
    /// DecimalValue.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class ShapeParameter
    {
        /// <summary>
        /// The constructor writes this field directly instead of going through the Value setter, so
        /// a default outside Minimum..Maximum is kept until the first assignment.
        /// </summary>
        private int value = default;

        public ShapeParameter(int minValue, int maxValue, int defaultValue,
                              Func<ShapeBase, string> labelFunction, int decimalPlaces = 0)
        {
            this.Minimum = minValue;
            this.Maximum = maxValue;
            this.Default = this.value = defaultValue;
            this.Label = labelFunction;
            this.DecimalPlaces = decimalPlaces;
            // Only 1 to 3 decimal places are scaled; 0 and any other count give a factor of 1, so
            // the value is read as a whole number.
            this.FactorOfTen = decimalPlaces switch
            {
                1 => 10,
                2 => 100,
                3 => 1000,
                _ => 1
            };
        }
        public int DecimalPlaces { get; }
        public int Default { get; }
        /// <summary>
        /// For example, Default 50 with FactorOfTen 10 gives 5.0.
        /// </summary>
        public decimal DecimalDefault => Default / (decimal)FactorOfTen;
        public decimal DecimalValue => value / (decimal)FactorOfTen;
        public int FactorOfTen { get; }
        public Func<ShapeBase, string> Label { get; }
        public int Maximum { get; }
        public int Minimum { get; }

        public int Value
        {
            get => value;
            // Minimum is applied first and Maximum last, so with Minimum 0 and Maximum 90, setting
            // 120 gives 90 and setting -5 gives 0; if Minimum were above Maximum the result would
            // be Maximum.
            set => this.value = Math.Min(this.Maximum, Math.Max(this.Minimum, value));
        }
    }

    private record DiagramTypefaces(
        SKTypeface Standard,
        SKTypeface Condensed);

    // Fonts in order of preference
    private static readonly Lazy<DiagramTypefaces> DiagramTypefacesLazy =
        new(GetDiagramTypefaces);

    /// <summary>
    /// Scans the installed font families for the first name in a fixed preference list and matches
    /// both the normal and the light condensed style from that one family. If no name is present,
    /// the default typeface serves for both. The Lazy field runs this once and caches the pair.
    /// </summary>
    private static DiagramTypefaces GetDiagramTypefaces()
    {
        var logger = Global.LogFactory.CreateLogger<ShapeBase>();
        // The family names are read once into an array, and Contains then compares each preferred
        // name exactly and case-sensitively against them.
        var fonts = SKFontManager.Default.FontFamilies.ToArray();
        var standardStyle = new SKFontStyle(SKFontStyleWeight.Normal,
            SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
        var condensedStyle = new SKFontStyle(SKFontStyleWeight.Light,
            SKFontStyleWidth.Condensed, SKFontStyleSlant.Upright);

        foreach (string fontName in new[] { "Bahnschrift", "Arial", "Liberation Sans", "Microsoft Sans Serif" })
        {
            if (fonts.Contains(fontName))
            {
                logger.LogInformation("Using {FontName} for diagram font", fontName);
                return new DiagramTypefaces(
                    SKFontManager.Default.MatchFamily(fontName, standardStyle)!,
                    SKFontManager.Default.MatchFamily(fontName, condensedStyle)!
                );
            }
        }

        logger.LogInformation("Using default of {FontName} for diagram font", SKTypeface.Default.FamilyName);
        return new DiagramTypefaces(SKTypeface.Default, SKTypeface.Default);
    }

    /// <summary>
    /// Together with DefaultPropSize these describe a 1 by 1 box centred on the origin.
    /// </summary>
    protected static readonly SKPoint DefaultLowerLeft = new SKPoint(-0.5f, -0.5f);
    protected static readonly SKSize DefaultPropSize = new SKSize(1.0f, 1.0f);

    /// <summary>
    /// Sixteen entries: two heights times four sides times two directions, each written as three
    /// space-separated words, which GetAngleOffset360 relies on when it splits them.
    /// </summary>
    protected static readonly string[] StartLocations360 = { "Bottom Back CCW", "Bottom Back CW",
        "Bottom Left CCW", "Bottom Left CW", "Bottom Front CCW", "Bottom Front CW",
        "Bottom Right CCW", "Bottom Right CW", "Top Back CCW", "Top Back CW",
        "Top Left CCW", "Top Left CW", "Top Front CCW", "Top Front CW",
        "Top Right CCW", "Top Right CW" };
    /// <summary>
    /// Keeps the eight entries beginning with "Bottom", in their original order.
    /// </summary>
    protected static readonly string[] StartLocations360Bottom =
        StartLocations360.Where(s => s.StartsWith("Bottom")).ToArray();
    protected static readonly string[] StartLocationsBottomTop = { "Bottom", "Top" };
    protected static readonly string[] StartLocationsLeftRight = { "Left", "Right" };
    protected static readonly string[] StartLocationsLeftRightBottomTop =
        { "Left", "Right", "Bottom", "Top" };
    protected static readonly string[] StartLocationsMatrix = { "Bottom Left", "Bottom Right",
        "Top Left", "Top Right" };
    /// <summary>
    /// Used by shapes that offer no choice of start location.
    /// </summary>
    protected static readonly string[] StartLocationsNA = Array.Empty<string>();

    protected const double OffsetRadians360 = 0.05;
    /// <summary>
    /// A full turn, 2π radians.
    /// </summary>
    protected const double Radians360 = 360.0 * Math.PI / 180.0;
    protected const string One = "1";
    /// <summary>
    /// Index of the parameter that the next "parm" element fills; ReadXml resets it and
    /// ReadSubElement advances it.
    /// </summary>
    private int xmlparmsReadCount = 0;
    #endregion

    /// <summary>
    /// NodesPerString wraps the same list that NodesPerStringList exposes, so later changes through
    /// the protected list show up in the public read-only view.
    /// </summary>
    protected ShapeBase(PropClass prop)
    {
        this.Prop = prop ?? throw new ArgumentNullException(nameof(prop));
        this.NodesPerStringList = new List<int>();
        NodesPerString = NodesPerStringList.AsReadOnly();
    }

    #region Abstract or Virtual Methods

    /// <summary>
    /// Returns an array of the different start locations for this drawing (ex: { "Left", "Right", "Bottom" } )
    /// </summary>
    public abstract string[] StartLocations
    {
        get;
    }

    /// <summary>
    /// The accessors below read and write through this property on every call, so it has to return
    /// the same parameter instances each time or a set value would be lost.
    /// </summary>
    protected abstract ShapeParameter[] ParmInfo
    {
        get;
    }

    internal abstract void InitShape(PropNodeCollection nodes);
    public abstract void MoveBy(float dx, float dy);
    public abstract void PaintShapeDiagram(SKCanvas g, int width, int height);
    public abstract void RotateBy(double centerX, double centerY, double deltaRadians);
    public abstract void ScaleBy(double centerX, double centerY, double ratioX, double ratioY);
    internal abstract void UpdateNodesPerString();

    /// <summary>
    /// UpdateNode passes this to each screen coordinate to map base positions into screen space.
    /// </summary>
    protected abstract SKPoint ConvertBaseToScreen(SKPoint basePt);
    protected abstract void ReadXmlAttributes(XmlReader reader);
    protected abstract void WriteXmlAttributes(XmlWriter writer);

    #endregion
    #region Diagram Text and Line Drawing

    /// <summary>
    /// Reading either typeface the first time triggers the font lookup.
    /// </summary>
    protected static SKTypeface DiagramTypefaceStandard => DiagramTypefacesLazy.Value.Standard;
    protected static SKTypeface DiagramTypefaceCondensed => DiagramTypefacesLazy.Value.Condensed;
    protected static SKColor DiagramTextColor => SKColors.Blue;
    protected static SKColor DiagramLineColor => SKColors.Black;

    #endregion
    #region Properties

    /// <summary>
    /// Both buffer dimensions change only through SetBufferSize.
    /// </summary>
    public int BufferHt { get; protected set; }
    public int BufferWi { get; protected set; }

    /// <summary>
    /// This is usually "lights", but in an RGB String it is "RGB Nodes"
    /// </summary>
    public string NodeLabel => Prop.StringType != default(PropStringType) ? "RGB Nodes" : "lights";

    public ReadOnlyCollection<int> NodesPerString { get; }
    protected List<int> NodesPerStringList { get; }
    /// <summary>
    /// Feeds the lights-per-string parameter label, which yields something like "Exact # of lights
    /// per " followed by the string label.
    /// </summary>
    public string NumberLabel => Prop.IsRgbPixels ? "Exact # of " : "Approximate # of ";
    /// <summary>
    /// ParmsMatch uses this count for both shapes, so an override changes how many parameters are
    /// compared.
    /// </summary>
    public virtual int ParmCount => ParmInfo.Length;
    public PropClass Prop { get; }
    public string StringLabel => Prop.StringLabel;
    public virtual SKSize DefaultSize => DefaultPropSize;

    #endregion
    #region Public Methods

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public virtual string CheckForErrors()
    {
        // The base shape always reports no error by returning an empty string.
        return string.Empty;
    }

    /// <summary>
    /// Returns the number of decimal places in the specified parameter; zero if there is no parmIndex'th parameter;
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public int GetDecimalPlaces(int parmIndex)
    {
        // This method and the accessors below treat an index at or past the end of ParmInfo as
        // absent and return zero or an empty string instead of throwing.
        if (parmIndex >= ParmInfo.Length) { return 0; }
        return ParmInfo[parmIndex].DecimalPlaces;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public decimal GetParmDefaultDecimal(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return 0; }
        return ParmInfo[parmIndex].DecimalDefault;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public virtual string GetParmLabel(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return string.Empty; }
        // The label is built from this shape each time it is asked for, so it follows the current
        // prop's labels.
        return ParmInfo[parmIndex].Label(this);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public decimal GetParmMaxDecimal(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return 0; }
        // The raw bound is divided by the factor, so Maximum 9999 with two decimal places reads as
        // 99.99.
        return ((decimal)ParmInfo[parmIndex].Maximum) / ((decimal)ParmInfo[parmIndex].FactorOfTen);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public decimal GetParmMinDecimal(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return 0; }
        return ((decimal)ParmInfo[parmIndex].Minimum) / ((decimal)ParmInfo[parmIndex].FactorOfTen);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public int GetParmValue(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return 0; }
        return ParmInfo[parmIndex].Value;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public decimal GetParmValueDecimal(int parmIndex)
    {
        if (parmIndex >= ParmInfo.Length) { return 0; }
        return ParmInfo[parmIndex].DecimalValue;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public bool ParmsMatch(ShapeBase otherShape)
    {
        // Returns false on null or on a different parameter count. Raw stored integers are
        // compared, and the loop stops at the first difference; two shapes that both have zero
        // parameters match.
        if (otherShape == null || ParmCount != otherShape.ParmCount) { return false; }
        var same = true;
        for (var p = 0; p < ParmCount && same; p++)
        {
            same = GetParmValue(p) == otherShape.GetParmValue(p);
        }
        return same;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void ReadXml(XmlReader reader)
    {
        // Resetting here makes the first "parm" element of this read fill parameter 0, whatever an
        // earlier read left behind.
        xmlparmsReadCount = 0;
        ReadXmlAttributes(reader);
        // Read keeps advancing until it returns false, and every start element it reaches is
        // passed to ReadSubElement by name.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                ReadSubElement(reader, reader.Name);
            }
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetParmDecValue(int parmIndex, decimal newValue)
    {
        if (parmIndex < ParmInfo.Length)
        {
            // Multiplies by ten once per decimal place, and the cast then truncates toward zero
            // before the setter clamps the result. With two places, 12.345 becomes 1234.5 and is
            // stored as 1234. A scaled value outside the int range makes the decimal-to-int cast
            // throw OverflowException.
            var factor = ParmInfo[parmIndex].DecimalPlaces;
            while (factor > 0)
            {
                newValue *= 10;
                factor--;
            }
            ParmInfo[parmIndex].Value = (int)newValue;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetParmIntValue(int parmIndex, int newValue)
    {
        // An index past the end is ignored, and an in-range value is clamped by the parameter's
        // setter.
        if (parmIndex < ParmInfo.Length)
        {
            ParmInfo[parmIndex].Value = newValue;
        }
    }

    /// <summary>
    /// Update the node's low x, y, high x, y values.
    /// </summary>
    internal virtual int UpdateNode(PropNodeClass node)
    {
        // A node without coordinates gets -1 on all four sides. Otherwise the bounds start at plus
        // and minus one million, so the first coordinate replaces them. Bottom takes the smallest
        // screen Y and Top the largest. The return value is the number of coordinates processed.
        if (node.ScreenCoords.Count == 0)
        {
            node.NodeBoundaryLeft = -1;
            node.NodeBoundaryRight = -1;
            node.NodeBoundaryBottom = -1;
            node.NodeBoundaryTop = -1;
        }
        else
        {
            node.NodeBoundaryLeft = 1e6f;
            node.NodeBoundaryRight = -1e6f;
            node.NodeBoundaryBottom = 1e6f;
            node.NodeBoundaryTop = -1e6f;
            foreach (var coords in node.ScreenCoords)
            {
                // Each coordinate is converted before its ScreenX and ScreenY are read, so the
                // bounds reflect the current screen mapping.
                coords.Update(ConvertBaseToScreen);
                node.NodeBoundaryLeft = Math.Min(node.NodeBoundaryLeft, coords.ScreenX);
                node.NodeBoundaryRight = Math.Max(node.NodeBoundaryRight, coords.ScreenX);
                node.NodeBoundaryBottom = Math.Min(node.NodeBoundaryBottom, coords.ScreenY);
                node.NodeBoundaryTop = Math.Max(node.NodeBoundaryTop, coords.ScreenY);
            }
        }
        return node.ScreenCoords.Count;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void WriteXml(XmlWriter writer)
    {
        // Attributes are written before sub-elements because an XmlWriter accepts attributes only
        // before an element's child content.
        WriteXmlAttributes(writer);
        WriteSubElements(writer);
    }

    #endregion
    #region Protected Methods

    protected static float GetBrightnessFromTrigValue(float cosine)
    { 
        // Maps a cosine from -1..1 onto roughly a third to one: 1 gives 0.99999, 0 gives 0.66666
        // and -1 gives 0.33333, so a light never goes fully dark.
        return (cosine / 3.0f + 0.66666f);
    }

    /// <summary>
    /// Create a parm that requests the number of strings; note: not all shapes actually have a number of strings parm!
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateStringCountParm(int minCount = 1, int maxCount = 1000, int defaultValue = 16)
    {
        // The label is built when asked for, from the shape passed in, so one parameter instance
        // reads correctly for whichever shape it belongs to.
        return new ShapeParameter(minCount, maxCount, defaultValue, shape => $"Actual # of {shape.StringLabel}s");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateLightsPerStringParm(int minLights = 1, int maxLights = 9999, int defaultValue = 50)
    { 
        return new ShapeParameter(minLights, maxLights, defaultValue, shape => $"{shape.NumberLabel}{shape.NodeLabel} per {shape.StringLabel}");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateFoldCountParm(int minFolds = 0, int maxFolds = 200, int defaultValue = 0)
    {
        return new ShapeParameter(minFolds, maxFolds, defaultValue, shape => $"# of Folds in each {shape.StringLabel}");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateTiltForwardParm(int minTilt = 0, int maxTilt = 90, int defaultValue = 0)
    { 
        return new ShapeParameter(minTilt, maxTilt, defaultValue, _ => "Tilt forward (degrees)");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateMotionEffectStartParm()
    { 
        // This parameter and the next are 0 or 1 switches whose default is 0.
        return new ShapeParameter(0, 1, 0, _ => "Motion effect start (0=back, 1=left)");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static ShapeParameter CreateAlternateNodesParm()
    { 
        return new ShapeParameter(0, 1, 0, _ => "Alternate nodes (0=no, 1=yes)");
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static double Arcsinh(double x)
    {
        // Inverse hyperbolic sine: 0 gives 0 and 1 gives about 0.8814.
        return Math.Log(x + Math.Sqrt(x * x + 1));
    }

    /// <summary>
    /// Computes the sine of the specified tilt.
    /// </summary>
    /// <param name="tiltDegrees">In degrees.</param>
    /// <returns>The sine of the tilt angle.</returns>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static float CalcTiltFactor(int tiltDegrees)
    {
        // For example, 30 degrees gives 0.5 and 90 degrees gives 1.
        return (float)(Math.Sin(Degrees2Radians(tiltDegrees)));
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static float ConeTruncate(int truncatePercentage)
    {
        // Turns a percentage cut into the fraction that remains: 25 gives 0.75 and 100 gives 0.
        return (1 - (truncatePercentage / 100.0f));
    }

    /// <summary>
    /// Takes an angle in degrees and converts it to an angle in radians.
    /// </summary>
    /// <param name="degrees">An angle in degrees.</param>
    /// <returns>An angle in radians.</returns>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static double Degrees2Radians(double degrees)
    {
        return (degrees * Math.PI / 180.0);
    }

    /// <summary>
    /// Draws the uploaded custom grid 
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void DrawCustomGrid(SKCanvas g, int width, int height, CustomLayout customGrid)
    {
        // Nothing is drawn for an empty grid or a missing cell array; the background fill below is
        // skipped as well.
        if (customGrid.Width == 0 || customGrid.Height == 0 || customGrid.GridArray == null)
        {
            return;
        }

        try
        {
            // Integer division happens before the conversion to float, so cells get whole-pixel
            // sizes; a 200-pixel width over 30 columns gives 6.
            float preferredGridSize = Math.Min(width / customGrid.Width, height / customGrid.Height);

            using var backgroundPaint = new SKPaint();
            backgroundPaint.Color = SKColors.DarkSlateGray;
            backgroundPaint.Style = SKPaintStyle.Fill;
            backgroundPaint.StrokeWidth = 0;
            // Fills the whole canvas; the same paint is then reused for the cells by changing its
            // colour.
            g.DrawPaint(backgroundPaint);

            // Cells of 3 pixels or more are drawn one by one. Smaller grids are drawn as a
            // one-pixel-per-cell bitmap scaled to fit instead.
            if (preferredGridSize >= 3)
            {
                // Draw the squares individually if we're going to get at least 1px margins between squares.

                var actualWidth = preferredGridSize * customGrid.Width;
                var actualHeight = preferredGridSize * customGrid.Height;
                // The grid is centred, with the +1 covering the gap that the last cell leaves.
                // With width 200 and 30 cells of 6, the grid spans 180 and starts at 10.5.
                var leftEdge = (width - actualWidth + 1) / 2;
                var topEdge = (height - actualHeight + 1) / 2;
                // Each square is one pixel smaller than its cell, leaving a one-pixel gap between
                // neighbours.
                var drawSize = preferredGridSize - 1;
                for (var lightLocY = 0; lightLocY < customGrid.GridArray.Length; lightLocY++)
                {
                    var lightLineX = customGrid.GridArray[lightLocY];
                    if (lightLineX == null) { continue; }

                    for (var lightLocX = 0; lightLocX < lightLineX.Length; lightLocX++)
                    {
                        // A cell whose StringAndNodeNum is 0 is drawn black and any other cell
                        // white.
                        var isUnused = lightLineX[lightLocX].StringAndNodeNum == 0;
                        backgroundPaint.Color = isUnused ? SKColors.Black : SKColors.White;
                        g.DrawRect(leftEdge + (lightLocX * preferredGridSize), topEdge + (lightLocY * preferredGridSize), drawSize, drawSize, backgroundPaint);
                    } ;
                }
            }
            else
            {
                // Both sides are scaled by the larger grid dimension, with 10 pixels of margin and
                // a 2-pixel minimum. For a 100 by 80 area and a 400 by 200 grid, the image is 90
                // by 35.
                var maxSize = Math.Max(customGrid.Width, customGrid.Height);
                var actualWidth = Math.Max((width - 10.0f) * customGrid.Width / maxSize, 2.0f);
                var actualHeight = Math.Max((height - 10.0f) * customGrid.Height / maxSize, 2.0f);

                var leftEdge = (width - actualWidth) / 2.0f;
                var topEdge = (height - actualHeight) / 2.0f;

                // One pixel per grid cell, coloured by the same rule as the large-cell path.
                using var imageBitmap = new SKBitmap(customGrid.Width, customGrid.Height, false);
                for (var lightLocY = 0; lightLocY < customGrid.GridArray.Length; lightLocY++)
                {
                    var lightLineX = customGrid.GridArray[lightLocY];
                    if (lightLineX == null) { continue; }

                    for (var lightLocX = 0; lightLocX < lightLineX.Length; lightLocX++)
                    {
                        var isUnused = lightLineX[lightLocX].StringAndNodeNum == 0;
                        SKColor lightColor = isUnused ? SKColors.Black : SKColors.White;
                        imageBitmap.SetPixel(lightLocX, lightLocY, lightColor);
                    }
                }

                // The float size is truncated to whole pixels, and ScalePixels resamples the small
                // image into it.
                using var scaledBitmap = new SKBitmap((int)actualWidth, (int)actualHeight, false);
                imageBitmap.ScalePixels(scaledBitmap, SKFilterQuality.High);
                using var scaledImage = SKImage.FromBitmap(scaledBitmap);
                g.DrawImage(scaledImage, leftEdge, topEdge);
            }
        }
        catch (Exception)
        {
            // Any drawing failure trips the assertion in debug builds and is otherwise swallowed,
            // leaving whatever was already drawn.
            Debug.Assert(false, "Couldn't show custom grid");
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void DrawStdStart(SKCanvas g, int width, int height)
    {
        // Draws "1" near the edge named by the prop's start location. The comparisons are exact,
        // so a value such as "Bottom Left" matches none and draws nothing.
        using var textFont = new SKFont(DiagramTypefaceStandard, size: 12, scaleX: 1, skewX: 0);
        using var textPaint = new SKPaint(textFont);
        textPaint.Color = DiagramTextColor;

        float centerX = width / 2.0f;
        float centerY = height / 2.0f;
        string startLoc = Prop.StartLocation;
        if (string.Equals(startLoc, "Left"))
        {
            g.DrawText(One, 4, centerY - 6, textPaint);
        }
        else if (string.Equals(startLoc, "Right"))
        {
            g.DrawText(One, width - 16, centerY - 6, textPaint);
        }
        else if (string.Equals(startLoc, "Top"))
        {
            g.DrawText(One, centerX + 3, 15, textPaint);
        }
        else if (string.Equals(startLoc, "Bottom"))
        {
            g.DrawText(One, centerX + 3, height - 6, textPaint);
        }
    }

    /// <summary>
    /// Draw a horizontal matrix on the specified graphics element
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void DrawHorizontalMatrix(SKCanvas g, int width, int height, int numStrings, int numFolds)
    {
        // Draws each string as horizontal runs stacked by folds and numbers it at the start side,
        // with a red arrow when the drawing runs off the canvas.
        using var textFont = new SKFont(DiagramTypefaceCondensed, size: 12, scaleX: 1, skewX: 0);
        using var textPaint = CreateDiagramTextPaint(textFont);
        using var linePaint = CreateDiagramLinePaint();
        using var arrowPaint = CreateDiagramArrowPaint();

        float labelLeftEdge = width - 15;

        string startLoc = Prop.StartLocation;
        int verticalOffset = 5;
        // Each string takes numFolds + 1 rows 5 pixels apart, with a gap of at least 5 before the
        // next string. With 2 folds the rows span 15, and if FontSpacing is 14 the gap is 5, so
        // each block is 20 and 8 strings need 160.
        int rowHgt = (numFolds + 1) * verticalOffset;
        float heightSpace = Math.Max(5, textPaint.FontSpacing - rowHgt);
        float totalBlockHgt = rowHgt + heightSpace;
        float conditioned_height = numStrings * totalBlockHgt;

        // The block is centred when it fits with 10 pixels to spare and starts 10 pixels from the
        // edge otherwise. Unless the start is at the top, the position is mirrored from the bottom
        // and every step is negated so rows climb upward.
        float vertPos = ((conditioned_height + 10) > height) ? 10 : (height - conditioned_height) / 2;
        if (!startLoc.StartsWith("Top"))
        {
            vertPos = height - vertPos;
            verticalOffset = -verticalOffset;
            heightSpace = -heightSpace;
        }

        bool startsLeft = startLoc.EndsWith("Left");
        // A left start puts the labels at x 0; otherwise they sit just right of where the lines
        // end.
        float strHorizPos = (startsLeft) ? 0 : labelLeftEdge + 3;
        bool unknownOrientation = false;
        for (int stringIndex = 0; stringIndex < numStrings; ++stringIndex)
        {
            // The first fold is on the side opposite the start, and later folds alternate.
            bool foldOnLeft = !startsLeft;

            // Draw the label
            g.DrawText(text: (stringIndex + 1).ToString(), x: strHorizPos, y: vertPos + 3, textPaint);

            // Draw the string
            for (int fold = 0; fold <= numFolds; ++fold)
            {
                g.DrawLine(x0: 15, y0: vertPos, x1: labelLeftEdge, y1: vertPos, linePaint);

                // This flag is overwritten on every row, so after the loops it shows only whether
                // the last row drawn fell outside the canvas.
                unknownOrientation = vertPos < 0 || vertPos > (height - 1);

                float nextVertPos = vertPos + verticalOffset;
                if (fold < numFolds)
                {
                    float foldX = (foldOnLeft) ? 15.0f : labelLeftEdge;
                    g.DrawLine(x0: foldX, y0: vertPos, x1: foldX, y1: nextVertPos, linePaint);
                    foldOnLeft = !foldOnLeft;
                }
                vertPos = nextVertPos;
            }
            vertPos += heightSpace;
        }

        // An off-canvas last row gets a small triangle at the label column pointing the way the
        // drawing ran: up at the top edge or down at the bottom.
        if (unknownOrientation && vertPos < 0)
        {
            // Show up arrow
            using var arrowPath = new SKPath();
            arrowPath.MoveTo(strHorizPos, 8);
            arrowPath.LineTo(strHorizPos + 12, 8);
            arrowPath.LineTo(strHorizPos + 6, 0);
            arrowPath.Close();
            g.DrawPath(arrowPath, arrowPaint);
        }
        else if (unknownOrientation && vertPos > height)
        {
            // Show down arrow
            using var arrowPath = new SKPath();
            arrowPath.MoveTo(strHorizPos, height - 9);
            arrowPath.LineTo(strHorizPos + 12, height - 9);
            arrowPath.LineTo(strHorizPos + 6, height - 1);
            arrowPath.Close();
            g.DrawPath(arrowPath, arrowPaint);
        }
    }

    /// <summary>
    /// Draw a vertical matrix on the specified graphics element
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static void DrawVerticalMatrix(SKCanvas g, int width, int height, int numStrings, int numFolds, bool isLeftToRight, bool labelTop)
    {
        // Vertical counterpart of DrawHorizontalMatrix: each string is a set of vertical runs
        // joined by folds at alternating ends, with label position and direction passed in.
        using var textFont = new SKFont(DiagramTypefaceCondensed, size: 12, scaleX: 1, skewX: 0);
        using var textPaint = CreateDiagramTextPaint(textFont);
        using var linePaint = CreateDiagramLinePaint();
        using var arrowPaint = CreateDiagramArrowPaint();

        float labelBottomEdge = height - 15;

        int horizontalOffset = 5;
        // Strings are separated by 8 pixels when there are no folds and 5 otherwise. With 4
        // strings and 1 fold, the total width is 2 × 4 × 5 + 4 × 5 = 60.
        int columnWidth = numFolds == 0 ? 8 : (horizontalOffset * 1);
        int rowWidth = (numFolds + 1) * numStrings * horizontalOffset + (numStrings * columnWidth);
        // A 60-pixel layout in a 200-pixel canvas starts at 70; if it does not fit with 10 to
        // spare, it starts at 10.
        float conditionedWidth = (rowWidth + 10) > width ? 10 : (width - rowWidth) / 2.0f;

        // Right-to-left layouts mirror the start position and negate both steps so columns move
        // leftward.
        if (!isLeftToRight)
        {
            conditionedWidth = width - conditionedWidth;
            horizontalOffset = -horizontalOffset;
            columnWidth = -columnWidth;
        }

        float horizontalPos = conditionedWidth;
        bool unknownOrientation = false;
        for (int stringIndex = 0; stringIndex < numStrings; ++stringIndex)
        {
            // The first fold is at the end opposite the labels.
            bool foldAtTop = !labelTop;

            // Draw the label
            g.DrawText(text: (stringIndex + 1).ToString(), x: horizontalPos - 3, y: labelTop ? 10 : labelBottomEdge + 11, textPaint);

            // Draw the string
            for (int fold = 0; fold <= numFolds; ++fold)
            {
                g.DrawLine(x0: horizontalPos, y0: labelBottomEdge, x1: horizontalPos, y1: 15, linePaint);

                // As in the horizontal matrix, this reflects only the last column drawn.
                unknownOrientation = horizontalPos < 0 || horizontalPos > (width - 1);

                float nextHorizontalPos = horizontalPos + horizontalOffset;
                if (fold < numFolds)
                {
                    float foldY = (foldAtTop) ? 15.0f : labelBottomEdge;
                    g.DrawLine(x0: horizontalPos, y0: foldY, x1: nextHorizontalPos, y1: foldY, linePaint);
                    foldAtTop = !foldAtTop;
                }
                horizontalPos = nextHorizontalPos;
            }
            horizontalPos += columnWidth;
        }

        // The arrow sits at the label row, pointing left or right toward the side the drawing ran
        // off.
        if (unknownOrientation && horizontalPos < 0)
        {
            // Show left arrow
            using var arrowPath = new SKPath();
            arrowPath.MoveTo(8, (labelTop ? 10 : labelBottomEdge + 11) - 10);
            arrowPath.LineTo(8, (labelTop ? 10 : labelBottomEdge + 11) + 2);
            arrowPath.LineTo(0, (labelTop ? 10 : labelBottomEdge + 11) - 4);
            arrowPath.Close();
            g.DrawPath(arrowPath, arrowPaint);
        }
        else if (unknownOrientation && horizontalPos > width)
        {
            // Show right arrow
            using var arrowPath = new SKPath();
            arrowPath.MoveTo(width - 9, (labelTop ? 10 : labelBottomEdge + 11) - 10);
            arrowPath.LineTo(width - 9, (labelTop ? 10 : labelBottomEdge + 11) + 2);
            arrowPath.LineTo(width - 1, (labelTop ? 10 : labelBottomEdge + 11) - 4);
            arrowPath.Close();
            g.DrawPath(arrowPath, arrowPaint);
        }
    }

    /// <summary>
    /// Each factory returns a new paint that the caller owns; the callers in this class dispose of
    /// it with using.
    /// </summary>
    protected static SKPaint CreateDiagramTextPaint(SKFont font) => new SKPaint(font)
    {
        Color = DiagramTextColor,
        IsAntialias = true
    };

    /// <summary>
    /// The default stroke width of 0 draws hairline strokes in Skia.
    /// </summary>
    protected static SKPaint CreateDiagramLinePaint(float strokeWidth = 0f) => new SKPaint
    {
        Color = DiagramLineColor,
        StrokeWidth = strokeWidth,
        Style = SKPaintStyle.Stroke,
        IsAntialias = true
    };

    protected static SKPaint CreateDiagramArrowPaint() => new SKPaint
    {
        Color = SKColors.Red,
        StrokeWidth = 0f,
        Style = SKPaintStyle.Fill,
        IsAntialias = true
    };

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static int GetAngleOffset360(string startLocation)
    {
        // Only three-word locations are read, using the middle word: "Top Left CW" gives 90. Any
        // other word count gives 0.
        int angleOffset = 0;
        string[] words = startLocation.Split(' ');
        if (words.Length == 3)
        {
            angleOffset = StartAngleHorizontal(words[1]);
        }
        return angleOffset;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static double GetStartAngleVertical(string startLocation)
    {
        // Prefix matches give Right π/2, Bottom π and Left 3π/2; anything else, Top included,
        // gives 0. So "Bottom Left" gives π.
        if (startLocation.StartsWith("Right"))
        {
            return Math.PI / 2.0;
        }
        else if (startLocation.StartsWith("Bottom"))
        {
            return Math.PI;
        }
        else if (startLocation.StartsWith("Left"))
        {
            return Math.PI * 1.5;
        }
        else
        {
            return 0;
        }
    }

    protected virtual void ReadSubElement(XmlReader reader, string elementName)
    {
        // The counter advances even when the value is missing or not an integer, so later parm
        // elements keep their positions. A bad third element leaves parameter 2 unchanged, and
        // elements beyond ParmInfo's length are ignored by SetParmIntValue.
        if (elementName == "parm")
        {
            string value = reader.GetAttribute("value");
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (int.TryParse(value, out int intParm))
                {
                    SetParmIntValue(xmlparmsReadCount, intParm);
                }
            }
            ++xmlparmsReadCount;
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void SetBufferSize(int newWidth, int newHeight)
    {
        this.BufferHt = newHeight;
        this.BufferWi = newWidth;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected static int StartAngleHorizontal(string startDirection)
    {
        // Matching is exact and case-sensitive; "Back" and any unrecognised word give 0.
        return startDirection switch
        {
            "Left" => 90,
            "Front" => 180,
            "Right" => 270,
            _ => 0
        };
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected void UpdateNodesPerString(int numStrings, int pixelNodesPerString)
    {
        // The list is cleared first so repeated calls do not append. With 3 strings and 50 pixel
        // nodes it becomes [50, 50, 50] for RGB pixel props and [1, 1, 1] otherwise.
        NodesPerStringList.Clear();
        int nodesPerString = this.Prop.IsRgbPixels ? pixelNodesPerString : 1;
        for (int n = 0; n < numStrings; n++)
        {
            NodesPerStringList.Add(nodesPerString);
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    protected virtual void WriteSubElements(XmlWriter writer)
    {
    }
    #endregion    
}
