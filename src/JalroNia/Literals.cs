/*
 * Holds the start-location names as constants: four sides and "CCW", sixteen side, Outside or
 * Inside and direction names, and eight corner and direction names.
 */
namespace JalroNia.Shared;

/// <summary>
/// Start location names. The shapes test them with StartsWith, Contains and EndsWith.
/// </summary>
public static class Literals
{
    /// <summary>
    /// The four side names also begin every compound name, so StartsWith("Top") matches
    /// "Top-Inside-CW" as well.
    /// </summary>
    public const string StartLocationTop = "Top";
    public const string StartLocationBottom = "Bottom";
    public const string StartLocationLeft = "Left";
    public const string StartLocationRight = "Right";
    /// <summary>
    /// "CW" lies inside "CCW", so a Contains or EndsWith test for "CW" also matches every
    /// counter-clockwise name. Test "CCW" first.
    /// </summary>
    public const string StartLocationCcw = "CCW";

    public const string StartLocationTopOutsideCw = "Top-Outside-CW";
    public const string StartLocationTopOutsideCcw = "Top-Outside-CCW";
    public const string StartLocationTopInsideCw = "Top-Inside-CW";
    public const string StartLocationTopInsideCcw = "Top-Inside-CCW";
    public const string StartLocationBottomOutsideCw = "Bottom-Outside-CW";
    public const string StartLocationBottomOutsideCcw = "Bottom-Outside-CCW";
    public const string StartLocationBottomInsideCw = "Bottom-Inside-CW";
    public const string StartLocationBottomInsideCcw = "Bottom-Inside-CCW";
    public const string StartLocationLeftOutsideCw = "Left-Outside-CW";
    public const string StartLocationLeftOutsideCcw = "Left-Outside-CCW";
    public const string StartLocationLeftInsideCw = "Left-Inside-CW";
    public const string StartLocationLeftInsideCcw = "Left-Inside-CCW";
    public const string StartLocationRightOutsideCw = "Right-Outside-CW";
    public const string StartLocationRightOutsideCcw = "Right-Outside-CCW";
    public const string StartLocationRightInsideCw = "Right-Inside-CW";
    public const string StartLocationRightInsideCcw = "Right-Inside-CCW";

    /// <summary>
    /// Corner names put Top or Bottom first, so StartsWith sees the vertical side and Contains
    /// finds Left or Right.
    /// </summary>
    public const string StartLocationBottomLeftCw = "Bottom-Left-CW";
    public const string StartLocationBottomLeftCcw = "Bottom-Left-CCW";
    public const string StartLocationBottomRightCw = "Bottom-Right-CW";
    public const string StartLocationBottomRightCcw = "Bottom-Right-CCW";
    public const string StartLocationTopLeftCw = "Top-Left-CW";
    public const string StartLocationTopLeftCcw = "Top-Left-CCW";
    public const string StartLocationTopRightCw = "Top-Right-CW";
    public const string StartLocationTopRightCcw = "Top-Right-CCW";
}
