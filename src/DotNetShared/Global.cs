using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.OS;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Logging and services shared by the library. Both work with no setup; a program may set its own.
/// </summary>
public static class Global
{
    public static ILoggerFactory LogFactory { get; set; } = new LoggerFactory();

    public static IServiceProvider Services { get; set; } =
        new ServiceCollection().AddSingleton<ISettings, DefaultSettings>().BuildServiceProvider();
}
