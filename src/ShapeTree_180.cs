namespace ZenriVel.Preview;

/// <summary>
/// Half wedge 3D tree
/// </summary>
public class ShapeTree_180 : ShapeWedgeTrees
{
	public ShapeTree_180(PropClass prop) : base(prop)
	{
		ParmInfo = [StringCount, LightsPerString, FoldCount, TruncateCone, ForwardTilt, Alternate];
	}

	protected override ShapeParameter[] ParmInfo { get; }

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
		// A location ending in "Left" selects one direction; every other location selects the
		// opposite one.
		var start = Prop.StartLocation;
		// The first argument is the wedge angle, in degrees, for this half tree.
		InitWedgeTree(180, start.EndsWith("Left"), nodes);
	}
}
