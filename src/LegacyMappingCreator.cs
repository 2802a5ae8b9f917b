/*
 * Values name who created a legacy mapping: none, system or user.
 */
namespace ZenriVel.Preview;

public enum LegacyMappingCreator
{
	none,
	system,
	user
}
