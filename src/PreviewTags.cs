/*
 * Downloads a text list of preview tags from a server URL into a local cache file, then loads it
 * line by line into a list exposed read-only through Tags.
 */
using static ZenriVel.DotNetShared.Global;
using ZenriVel.DotNetShared.Online;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.Preview;

public class PreviewTags
{
    const int CacheHours = 72;
    const int MaxTags = 9999;
    const int MaxTagLength = 99;
    private readonly ILogger? logger;
    private readonly List<string> tags = new List<string>();


    internal PreviewTags()
    {
        // Tags wraps the same list, so it reflects every later Clear and Add.
        Tags = tags.AsReadOnly();
        logger = LogFactory.CreateLogger<PreviewTags>();
    }

    public IReadOnlyList<string> Tags { get; }

    public async Task DownloadDataAsync(CancellationToken token)
    {
        // A query value taken from the current millisecond, 0 to 999, and appended to the URL.
        string cacheBust = DateTime.Now.Millisecond.ToString();
        string downloadUrl = OnlineClient.UrlCombine(LORPath.LORServer, "previews/previewtags.txt");
        string? offlineFile = LORPath.GetOfflinePath(downloadUrl);
        // The list is cleared before anything can fail, so a throw or a missing file leaves Tags
        // empty.
        tags.Clear();
        if (string.IsNullOrEmpty(offlineFile))
            throw new InvalidOperationException("Get preview tags: no offline file for " + downloadUrl);
        await OnlineClient.Instance.DownloadToDiskAsync(logger, downloadUrl + "?" + cacheBust, offlineFile, token, CacheHours);
        if (!File.Exists(offlineFile))
            return;
        foreach (string line in File.ReadLines(offlineFile))
        {
            string newTag = line.Trim();
            // Keeps trimmed lines of 1 to 99 characters, so blank lines are dropped, and stops
            // adding once 9999 tags are held.
            if (newTag.Length > 0 && newTag.Length <= MaxTagLength && tags.Count < MaxTags)
                tags.Add(newTag);
        }
    }
}
