/*
 * Values name the string types: traditional, RGB, RGBW and the two "Dumb" variants.
 */
namespace ZenriVel.Preview;

public enum PropStringType
{
	Traditional,
	RGB,
	DumbRGB,
	DumbRGBW,
	RGBW
}
