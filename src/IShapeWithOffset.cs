/*
 * Shapes with an offset expose X and Y scale, X and Y offset, and a rotation given as radians with
 * its cosine and sine, and map a base point through RotateAndScale.
 */
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace ZenriVel.Preview;

public interface IShapeWithOffset {
	float ScaleX { get; }

	float ScaleY { get; }

	float OffsetX { get; }

	float OffsetY { get; }

	double Radians { get; }

	double RotationCosine { get; }

	double RotationSine { get; }

	SKPoint RotateAndScale(SKPoint basePt);
}
