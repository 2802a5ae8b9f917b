/*
 * Members expose a buffer position, their prop node, screen coordinates and buffer points.
 */
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace ZenriVel.Preview;

public interface IPropOrGroupNode {
	int BufferX { get; }
	int BufferY { get; }
	PropNodeClass PropNode { get; }
	List<PropNodeClass.ScreenPoint> ScreenCoords { get; }
	List<SKPointI> BufferPoints { get; }
}
