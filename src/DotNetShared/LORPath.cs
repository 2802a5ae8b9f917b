namespace ZenriVel.DotNetShared;

public enum PathIds
{
    Previews,
    DimmingCurve
}

/// <summary>
/// Points the library at this machine: the data folder, the web server and the offline cache.
/// </summary>
public static class LORPath
{
    /// <summary>The folder that holds the Previews and DimmingCurve folders.</summary>
    public static string? DataDirectory { get; set; }

    /// <summary>The web server's base address.</summary>
    public static string LORServer { get; set; } = string.Empty;

    /// <summary>The folder for downloaded files; Offline under the data folder when unset.</summary>
    public static string? OfflineDirectory { get; set; }

    public static string? GetDirectory(PathIds id) =>
        DataDirectory == null ? null : Path.Combine(DataDirectory, id.ToString());

    /// <summary>
    /// The cache file for a URL: its path below the offline folder, without the query.
    /// </summary>
    public static string? GetOfflinePath(string url)
    {
        var folder = OfflineDirectory ?? (DataDirectory == null ? null : Path.Combine(DataDirectory, "Offline"));
        if (folder == null || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return null;
        var localPath = uri.AbsolutePath.TrimStart('/');
        if (localPath.Length == 0)
            return null;
        return Path.Combine(folder, uri.Host, Path.Combine(localPath.Split('/')));
    }
}
