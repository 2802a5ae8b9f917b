/*
 * Values name the ways a prop group can be arranged, such as horizontal, vertical, nested or
 * custom.
 */
namespace ZenriVel.Preview;

public enum PropGroupArrangement
{
	None,
	Horizontal,
	Vertical,
	Preview,
	Nested,
	HorizontalTop,
	VstackHfill,
	Custom,
	HstackVfill
}
