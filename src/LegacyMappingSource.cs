/*
 * Values name a legacy mapping's source: a channel, an RGB channel or the pixel editor.
 */
using System.Runtime.CompilerServices;

namespace ZenriVel.Preview;

public enum LegacyMappingSource
{
	channel,
	RGB_channel,
	Pixel_Editor
}
