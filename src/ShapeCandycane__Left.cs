using ZenriVel.DotNetShared;
using SkiaSharp;
using System.Reflection;
namespace ZenriVel.Preview;
public class ShapeCandycane__Left : ShapeCandycane
{
    public ShapeCandycane__Left(PropClass prop) : base(prop) { }

    /// <summary>
    /// Paint a diagram to represent this Candycane, using ParmInfo[?].Value
    /// for relevant data.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void PaintShapeDiagram(SKCanvas g, int width, int height)
    {
        DrawCandyCane(g, width, height, 1);
    }

    /// <summary>
    /// Generate a list of coordinates and layout of (usually GRB) nodes
    /// assuming left orientation.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        InitCandyCane(1, nodes);
    }
}
