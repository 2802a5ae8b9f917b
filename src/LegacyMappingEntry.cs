namespace ZenriVel.Preview;

/// <summary>
/// Links a channel name of an older show file, by its first channel, to a prop of the preview.
/// </summary>
public class LegacyMappingEntry
{
    public LegacyMappingEntry(string? id, string legacyName, LegacyMappingSource source, ChannelSettings firstChannel)
    {
        Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        LegacyName = legacyName;
        Source = source;
        FirstChannel = firstChannel;
    }

    public string Id { get; }

    public string LegacyName { get; }

    public LegacyMappingSource Source { get; }

    public ChannelSettings FirstChannel { get; }

    public PropClass? PreviewProp { get; private set; }

    public LegacyMappingCreator Creator { get; private set; }

    public void MapToProp(PropClass prop, LegacyMappingCreator creator)
    {
        PreviewProp = prop;
        Creator = creator;
    }
}
