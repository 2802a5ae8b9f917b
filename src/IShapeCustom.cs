/*
 * Shapes built from a custom grid expose that grid as a CustomLayout.
 */
using System.Runtime.CompilerServices;

namespace ZenriVel.Preview;

public interface IShapeCustom {
	CustomLayout CustomGrid { get; }
}
