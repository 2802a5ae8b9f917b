using System.Xml;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.NameIdCollection;

/// <summary>
/// The top-level collection, kept in one XML file.
/// </summary>
public class SharedObjectCollection<T> : SharedObjectSubCollection<T> where T : SharedObjectBase
{
    private readonly ILogger logger;
    private DateTime loadedWriteTime;

    public SharedObjectCollection(ILogger logger)
    {
        this.logger = logger;
    }

    public string? FileName { get; set; }

    public bool UnsavedChanges { get; set; }

    private string RootTag => XmlTag + "Collection";

    public void Save(LORResult? result)
    {
        var fileName = FileName ?? throw new InvalidOperationException("No file name for " + RootTag);
        FileUtils.CreateDirectoryForFile(fileName);
        using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement(RootTag);
            WriteXml(writer, ItemProperties, result ?? new LORResult());
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        loadedWriteTime = File.GetLastWriteTimeUtc(fileName);
        UnsavedChanges = false;
    }

    /// <summary>
    /// Loads the file when it was written since the last load or save. An error is logged and
    /// reported in result, and the objects stay as they were.
    /// </summary>
    public async Task ReloadIfChangedAsync(LORResult? result, CancellationToken token)
    {
        var fileName = FileName;
        if (fileName == null || !File.Exists(fileName))
            return;
        var writeTime = File.GetLastWriteTimeUtc(fileName);
        if (writeTime == loadedWriteTime)
            return;

        try
        {
            var text = await File.ReadAllTextAsync(fileName, token);
            var loaded = new SharedObjectSubCollection<T>();
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement() && reader.Name == XmlTag)
                    {
                        using var subReader = reader.ReadSubtree();
                        loaded.ReadXmlObject(subReader);
                    }
                }
            }

            foreach (var item in loaded)
            {
                item.Init();
                if (item.ReadWarning != null)
                    result?.AddWarning(item.Name + ": " + item.ReadWarning);
            }

            Clear();
            Add(loaded);
            loadedWriteTime = writeTime;
            UnsavedChanges = false;
            logger.LogInformation("Loaded {Count} from {FileName}", Count, fileName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Unable to load {FileName}", fileName);
            result?.AddWarning("Unable to load " + fileName + ": " + ex.Message);
        }
    }
}
