/*
 * Values name traditional prop wiring: one channel per color or a one-channel multicolor string.
 */
namespace ZenriVel.Preview;

public enum PropTraditionalType
{
	Channel_per_color,
	Multicolor_string_1_ch
}
