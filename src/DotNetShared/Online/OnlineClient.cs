using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Online;

/// <summary>
/// Downloads files from the web server into the offline cache.
/// </summary>
public class OnlineClient
{
    private static readonly HttpClient Http = new();

    public static OnlineClient Instance { get; } = new OnlineClient();

    public static string UrlCombine(string baseUrl, string path) => baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');

    /// <summary>
    /// Saves the file at url to localFile, unless localFile is younger than cacheHours. A failed
    /// download is logged and keeps what is on disk.
    /// </summary>
    public async Task DownloadToDiskAsync(ILogger? logger, string url, string localFile, CancellationToken token, int cacheHours)
    {
        if (File.Exists(localFile) && File.GetLastWriteTimeUtc(localFile) > DateTime.UtcNow.AddHours(-cacheHours))
            return;
        try
        {
            var bytes = await Http.GetByteArrayAsync(url, token);
            FileUtils.CreateDirectoryForFile(localFile);
            await File.WriteAllBytesAsync(localFile, bytes, token);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            logger?.LogWarning(ex, "Download of {Url} failed", url);
        }
    }
}
