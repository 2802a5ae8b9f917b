/*
 * Motion rows expose an id, an event count, an editable name, a subregion and a default id.
 */
using System.Runtime.CompilerServices;

namespace ZenriVel.Preview;

public interface IIdEventCount {
	string Id { get; }

	int EventCount { get; }
}

public interface IMotionRow : IIdEventCount {
	string Name { get; set; }

	SubregionDef Subregion { get; }

	string DefaultId { get; }
}
