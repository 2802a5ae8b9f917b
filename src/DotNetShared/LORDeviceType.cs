namespace ZenriVel.DotNetShared;

/// <summary>
/// The kind of output a channel goes to. The files name each kind in several ways, so the names
/// of one kind share its value.
/// </summary>
public enum LORDeviceType
{
    None = 0,
    Unknown = None,
    LOR = 1,
    NormalLOR = LOR,
    LorNetwork = LOR,
    DMX = 2,
    E131 = DMX
}

public enum ChannelEffectEnum
{
    Intensity,
    DMXIntensity
}
