/*
 * Quarter-circle wedge tree that passes 90 degrees and the start side to the shared wedge layout.
 */
using System;

namespace ZenriVel.Preview;

public class ShapeTree_90 : ShapeWedgeTrees
{
    protected override ShapeParameter[] ParmInfo { get; }

    public ShapeTree_90(PropClass prop) : base(prop)
    {
        ParmInfo = [StringCount, LightsPerString, FoldCount, TruncateCone, ForwardTilt, Alternate];
    }
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal override void InitShape(PropNodeCollection nodes)
    {
        string start = Prop.StartLocation;
        // Locations ending in Left pass true; every other value passes false.
        InitWedgeTree(90, start.EndsWith("Left"), nodes);
    }
}
