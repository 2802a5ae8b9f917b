/*
 * Values name six orientations for a group member: normal, three rotations and two flips.
 */
namespace ZenriVel.Preview;

public enum GroupMemberOrientation
{
	normal,
	rotate_left,
	rotate_right,
	rotate_180,
	flip_horizontal,
	flip_vertical
}
