using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared.OS;

/// <summary>
/// The settings used when the program registers none of its own.
/// </summary>
public class DefaultSettings : ISettings
{
    public SKColor DefaultCustomBulbColor => SKColors.White;
}
