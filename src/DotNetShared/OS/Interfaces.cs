namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
/// The application settings the library reads.
/// </summary>
public interface ISettings
{
    SKColor DefaultCustomBulbColor { get; }
}

/// <summary>
/// The licence level of the running program, handed in by the caller.
/// </summary>
public interface ILORActivation
{
    bool FeatureLevelSupportsDeviceType(LORDeviceType deviceType);

    bool FeatureLevelSupportsChannel(LORDeviceType deviceType, int network, byte unit);
}
