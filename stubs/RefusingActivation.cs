// Stand-in for the licence (ILORActivation), which the host program hands to GetPropWarnings.
// The real licence and its server are not part of this library; this stand-in refuses every
// feature level, always, so the checks behind the licence stay in force.
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.Stubs;

public sealed class RefusingActivation : ILORActivation
{
    public bool FeatureLevelSupportsDeviceType(LORDeviceType deviceType) => false;

    public bool FeatureLevelSupportsChannel(LORDeviceType deviceType, int network, byte unit) => false;
}
