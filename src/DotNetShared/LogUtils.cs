using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Reports errors through the logger of the class that met them.
/// </summary>
public class LogUtils
{
    public static LogUtils Instance { get; } = new LogUtils();

    public void SendErrorToLOR(ILogger logger, Exception ex, string context)
    {
        logger.LogError(ex, "{Context}", context);
    }
}
