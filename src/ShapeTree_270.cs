namespace ZenriVel.Preview;

/// <summary>
/// Three-quarter wedge 3D tree
/// </summary>
public class ShapeTree_270 : ShapeWedgeTrees
{
    private readonly ShapeParameter[] parmInfo;

	public ShapeTree_270(PropClass prop) : base(prop)
	{
		parmInfo = [StringCount, LightsPerString, FoldCount, TruncateCone, ForwardTilt, Alternate];
	}

	protected override ShapeParameter[] ParmInfo => parmInfo;

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	internal override void InitShape(PropNodeCollection nodes)
	{
		// A location ending in "Left" selects one direction; every other location selects the
		// opposite one.
		var start = Prop.StartLocation;
		// The first argument is the wedge angle passed for this three-quarter tree.
		InitWedgeTree(270, start.EndsWith("Left"), nodes);
	}
}
