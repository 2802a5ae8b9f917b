/*
 * Holds one preview: its props, its groups, legacy channel mappings and an optional background,
 * and reads and writes them as XML through the overridden collection hooks. Groups are initialized
 * lazily on the first read of Groups, which links each group's members and then refreshes all
 * groups in dependency order through UpdateGroups. Reading into the groups field during loading
 * does not trigger that step. Init must run before revision changes are logged or OnPropsChanged
 * marks the global preview collection as unsaved. The remaining methods scan props and groups to
 * build warnings, channel maps, summaries and clones, and to find the largest empty area of the
 * layout.
 */
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.DotNetShared.OS.Interfaces;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using static ZenriVel.DotNetShared.TextUtils;
using static ZenriVel.DotNetShared.XmlUtils;

namespace ZenriVel.Preview;

[Obfuscation(Exclude = true)]
public class PreviewClass : SharedObjectBase, IComparable<PreviewClass>
{
  /// <summary>
  /// Upper bound for Brightness; the constructor starts every preview at this value and the setter
  /// clamps to 0 through it.
  /// </summary>
  public const int MaxBackgroundBrightness = 20;

  /// <summary>
  /// Public properties of PreviewClass gathered once; ExportFile passes them to WriteXml as the
  /// property list for the preview element.
  /// </summary>
  public static readonly PropertyInfo[] XmlProperties = GetPublicProperties(typeof(PreviewClass));
  /// <summary>
  /// Root element name and version attribute that ExportPropFile writes around the exported props
  /// and groups.
  /// </summary>
  private const string PropExportTag = "PixelEditorPropExport";
  private const int PropExportVersion = 1;
  private readonly ILogger logger;

  /// <summary>
  /// Backing store for Groups. ReadXmlCollections fills it directly, so loading groups does not run
  /// InitGroups; every other use goes through the Groups getter.
  /// </summary>
  private readonly SharedObjectSubCollection<PropGroup> groups = [];
  private int brightness;
  private int revision;

  /// <summary>
  /// Set by a successful Init; until then Revision changes are not logged and OnPropsChanged does
  /// not mark the global collection as unsaved.
  /// </summary>
  private bool initialized;
  /// <summary>
  /// 0 until Groups is first read, then 1; it is swapped atomically so InitGroups starts at most
  /// once.
  /// </summary>
  private int groupsInitialized;

  public PreviewClass(string? newid = null)
    : base(newid)
  {
    logger = Global.LogFactory.CreateLogger<PreviewClass>();
    Brightness = MaxBackgroundBrightness;
  }

  public PropCollection Props { get; } = new();
  /// <summary>
  /// Filled by ReadXmlCollections from LegacyMap elements and written back by WriteXmlCollections;
  /// entries without a PreviewProp are not written.
  /// </summary>
  public List<LegacyMappingEntry> LegacyMapping { get; } = new();

  public event EventHandler? PropsChanged;

  /// <summary>
  /// The groups in this Preview.
  /// </summary>
  public SharedObjectSubCollection<PropGroup> Groups
  {
    get
    {
      // Exchange sets the flag before InitGroups runs, so the Groups reads inside InitGroups
      // return the field without recursing, and later or concurrent callers skip initialization.
      if (Interlocked.Exchange(ref groupsInitialized, 1) == 0)
      {
        InitGroups();
      }

      return groups;
    }
  }

  /// <summary>
  /// The file name of the background for this preview.
  /// If the preview contained an embedded background image
  /// this will contain the name of the temporary file that
  /// contains the embedded image.
  /// </summary>
  public string BackgroundFile { get; set; } = null!;

  /// <summary>
  /// The background of this preview.
  /// Will be null unless the preview contained a background
  /// which was embedded within the project file.
  /// </summary>
  [XmlIgnore]
  public ImageInfo? BackgroundImage { get; set; }

  /// <summary>
  /// True for an embedded image or for any non-empty file name; whether the file exists is not
  /// checked here.
  /// </summary>
  public bool HasBackground => BackgroundImage != null || !string.IsNullOrEmpty(BackgroundFile);

  /// <summary>
  /// How bright the background image is.
  /// Value will be between 0 and MaxBackgroundBrightness.
  /// </summary>
  public int Brightness
  {
    get => brightness;
    set
    {
      // Clamps into 0..MaxBackgroundBrightness, so -5 becomes 0 and 35 becomes 20.
      var newValue = Math.Min(MaxBackgroundBrightness, Math.Max(0, value));
      if (newValue != Brightness)
      {
        brightness = newValue;
      }
    }
  }

  public int Revision
  {
    get => revision;
    set
    {
      // Changes are logged only after Init and only for named previews, so values assigned while
      // loading are not logged.
      if (initialized && !string.IsNullOrEmpty(Name))
      {
        logger.LogInformation("Updating revision on preview '{0}' from {1} to {2}", Name, revision, value);
      }

      revision = value;
    }
  }

  [XmlIgnore]
  public DateTime LastChangeTime { get; private set; }

  /// <summary>
  /// Both filters are lazy and run against Props again on every enumeration, so they reflect later
  /// additions.
  /// </summary>
  public IEnumerable<PropClass> MasterProps => Props.Where(p => !p.IsSubProp);

  public IEnumerable<PropClass> SubProps => Props.Where(p => p.IsSubProp);

  /// <summary>
  /// Read-only previews are recognised solely by an id ending in "-ro", in any letter case.
  /// </summary>
  public bool IsReadOnly => Id.EndsWith("-ro", StringComparison.OrdinalIgnoreCase);

  #region IComparable<PreviewClass> Members

  /// <summary>
  /// Turns a channel string into display text. LorNetwork channels show the network name, a
  /// two-digit hex unit and the circuit, so unit 10 appears as Unit#0A. E131 channels show the
  /// universe and channel. Any other type shows its type name followed by the channel string
  /// without its first character.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public static string ChannelString2UserString(string channelString)
  {
    var channelStruct = ChannelStruct.FromChannelString(channelString);

    var friendlyName = channelStruct.DeviceType.ToString();
    return channelStruct.DeviceType switch
    {
      LORDeviceType.LorNetwork => friendlyName + " " + NetworkPreferences.Instance.GetLorNetName(channelStruct.NetworkNumber) + " Unit#" +
                                  channelStruct.UnitNumber.ToString("X2") + " Circuit#" + channelStruct.Circuit,
      LORDeviceType.E131 => friendlyName + " Univ#" + channelStruct.NetworkNumber + " Ch#" + channelStruct.Circuit,
      _ => friendlyName + " " + channelString[1..]
    };
  }

  /// <summary>
  /// Orders previews by Name using current-culture rules; a null name sorts before any non-null
  /// name.
  /// </summary>
  public int CompareTo(PreviewClass? other)
  {
    return string.Compare(Name, other?.Name, StringComparison.CurrentCulture);
  }

  #endregion

  #region Load/Save

  /// <summary>
  /// Writes the selected items into a standalone XML file under a versioned root element: each
  /// distinct prop first, then each distinct group, using the same element tags as the full preview
  /// file. Returns the number of elements written. The writer is disposed, which closes the file,
  /// when the using block exits, even if writing fails.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public int ExportPropFile(string filename, PropOrGroupBase[] selectedItems, LORResult result)
  {
    var exportCount = 0;

    logger.LogInformation("Export to: " + filename);
    // Creates the target folder first, because XmlWriter.Create fails on a path whose directory
    // does not exist.
    FileUtils.CreateDirectoryForFile(filename);

    var settings = new XmlWriterSettings { Indent = true };

    using (var writer = XmlWriter.Create(filename, settings))
    {
      writer.WriteStartDocument();
      writer.WriteStartElement(PropExportTag);
      writer.WriteAttributeString("version", PropExportVersion.ToString());

      var props = PropOrGroupBase.DistinctProps(selectedItems);
      for (var i = 0; i < props.Length; i++)
      {
        props[i].WriteXml(writer, Props.XmlTag, PropClass.XmlProperties, result);
        exportCount++;
      }

      var selectedGroups = PropOrGroupBase.DistinctGroups(selectedItems);
      for (var i = 0; i < selectedGroups.Length; i++)
      {
        selectedGroups[i].WriteXml(writer, Groups.XmlTag, PropGroup.XmlProperties, result);
        exportCount++;
      }

      writer.WriteEndElement();
      writer.WriteEndDocument();
    }

    return exportCount;
  }

  /// <summary>
  /// Writes this whole preview as a single document, using the element tag that the global preview
  /// collection uses for its members.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void ExportFile(string filename, LORResult result)
  {
    logger.LogInformation("Export to: " + filename);
    FileUtils.CreateDirectoryForFile(filename);

    var settings = new XmlWriterSettings { Indent = true };

    using (var writer = XmlWriter.Create(filename, settings))
    {
      writer.WriteStartDocument();
      WriteXml(writer, PreviewCollections.Previews.XmlTag, XmlProperties, result);
      writer.WriteEndDocument();
    }
  }

  /// <summary>
  /// Returns the groups whose PropList contains the prop. The query is deferred, so it runs against
  /// Groups each time it is enumerated.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public IEnumerable<PropGroup> GetParentGroups(PropClass prop)
  {
    return from PropGroup grp in Groups where grp.PropList.Contains(prop) select grp;
  }

  /// <summary>
  /// Refreshes each parent group of the prop with events enabled, in the order Groups lists them
  /// rather than in the dependency order that UpdateGroups uses.
  /// </summary>
  public void UpdateParentGroups(PropClass prop)
  {
    foreach (var groupClass in GetParentGroups(prop))
    {
      groupClass.UpdateGroup(true);
    }
  }

  /// <summary>
  /// Renumbers the props back to back: each prop starts at the channel after the previous prop's
  /// last one. Parent groups are collected along the way, deduplicated and then refreshed once with
  /// events, in dependency order. A cycle among them makes UpdateGroups throw after all props have
  /// been renumbered.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void RenumberChannels(IEnumerable<PropClass> propList, ChannelStruct firstChannel, int maxChannel, bool separateId)
  {
    var parentGroups = new List<PropGroup>();

    foreach (var prop in propList)
    {
      prop.RenumberChannels(firstChannel, maxChannel, separateId);
      firstChannel = prop.NextAvailableChannel();
      parentGroups.AddRange(GetParentGroups(prop));
    }

    UpdateGroups(parentGroups.Distinct().ToList(), true);
  }

  #endregion

  #region Groups

  /// <summary>
  /// Routes the item to Props or Groups by its runtime type; an item that is neither is ignored.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void AddPropOrGroup(PropOrGroupBase propOrGroup)
  {
    if (propOrGroup is PropClass prop)
    {
      Props.Add(prop);
    }

    if (propOrGroup is PropGroup pg)
    {
      Groups.Add(pg);
    }
  }

  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public bool Contains(PropOrGroupBase propOrGroup)
  {
    var prop = propOrGroup as PropClass;
    var pg = propOrGroup as PropGroup;

    // The as casts yield null for the other type, so only the matching collection is searched.
    return (prop != null && Props.Contains(prop)) || (pg != null && Groups.Contains(pg));
  }

  /// <summary>
  /// Adds the groups and then refreshes them without events in dependency order, so member groups
  /// that are also in the list are updated first. A cycle throws after the groups have already been
  /// added.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void AddGroups(IList<PropGroup> grouplist)
  {
    Groups.Add(grouplist);
    UpdateGroups(grouplist, false);
  }

  /// <summary>
  /// Updates the group membership and on/off colors for "groups"
  /// </summary>
  /// <param name="groupsToUpdate"></param>
  /// <param name="fireEvent"></param>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public static void UpdateGroups(IEnumerable<PropGroup> groupsToUpdate, bool fireEvent)
  {
    // Each pass updates and removes every pending group none of whose member groups is still
    // pending; groups outside the list count as ready. Example: A contains B and B contains C,
    // listed in that order. Pass 0 updates C, pass 1 updates B and pass 2 updates A. A chain needs
    // at most one pass per group, so maxPasses is the starting count.
    var fullList = new List<PropGroup>(groupsToUpdate);
    for (int pass = 0, maxPasses = fullList.Count; fullList.Count > 0 && pass < maxPasses; pass++)
    {
      // Iterates a snapshot because fullList shrinks inside the loop. A group removed earlier in
      // the same pass already counts as ready, so a list ordered leaves first finishes in one
      // pass.
      foreach (var groupClass in fullList.ToArray())
      {
        var setDependencies = groupClass.MemberList.Select(m => m.PropOrGroup).OfType<PropGroup>();
        var intersect = setDependencies.Intersect(fullList);
        if (intersect.Count() == 0)
        {
          groupClass.UpdateGroup(fireEvent);
          fullList.Remove(groupClass);
          groupClass.HasCycle = false;
        }
      }
    }

    // Anything still pending is in a cycle or depends on a group that is, and both kinds get
    // HasCycle, which GetOtherWarnings reports.
    if (fullList.Count > 0)
    {
      // Tag the groups that we never got to updating and mark them each as having cycle

      foreach (var groupClass in fullList)
      {
        groupClass.HasCycle = true;
      }

      // Groups updated before the failure keep their updates and have HasCycle false; the message
      // lists each leftover group through its ToString.
      throw new Exception("Unable to initialize these groups due to circular definitions:" +
                          Environment.NewLine + string.Join(Environment.NewLine, fullList));
    }
  }

  /// <summary>
  /// Updates the object with the contents of a different preview object
  /// </summary>
  /// <param name="sourcePreview"></param>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void UpdateFrom(PreviewClass? sourcePreview)
  {
    // A null source leaves this preview unchanged and raises no event.
    if (sourcePreview == null)
    {
      return;
    }

    logger.LogInformation("Updating preview '{0}' rev {1} from '{2}' rev {3}", Name, Revision, sourcePreview.Name,
      sourcePreview.Revision);

    // Only update the background file name if the source preview has a valid file name.
    // Don't clear() out the name if the file doesn't exist.
    if (sourcePreview.BackgroundImage != null)
    {
      // An embedded source image replaces ours, and BackgroundFile is left as it was.
      BackgroundImage = sourcePreview.BackgroundImage;
    }
    else if (BackgroundImage == null && !string.IsNullOrEmpty(sourcePreview.BackgroundFile) &&
             File.Exists(sourcePreview.BackgroundFile))
    {
      BackgroundFile = sourcePreview.BackgroundFile;
    }

    Brightness = sourcePreview.Brightness;
    // Its setter logs the change when this preview is initialized and named.
    Revision = sourcePreview.Revision;

    // Props and groups are replaced wholesale with the source's contents, and Init then
    // re-initializes the props so the preview counts as initialized.
    Props.Clear();
    Props.Add(sourcePreview.Props);
    Groups.Clear();
    Groups.Add(sourcePreview.Groups);
    Init();

    // Raised last so handlers see the fully replaced contents; once initialized, it also marks the
    // collection unsaved.
    OnPropsChanged(EventArgs.Empty);
  }

  #endregion

  #region Initialization

  /// <summary>
  /// Initializes the props and marks the preview ready. A failure is reported with the preview name
  /// and rethrown wrapped, and initialized keeps its previous value.
  /// </summary>
  public override void Init()
  {
    try
    {
      Props.InitCollection();
      initialized = true;
    }
    catch (Exception ex)
    {
      var newMessage = "Error initializing preview: " + Name;
      LogUtils.Instance.SendErrorToLOR(logger, ex, newMessage);
      throw new Exception(newMessage, ex);
    }
  }

  /// <summary>
  /// Runs once, from the first read of Groups. Each group resolves its members against this
  /// preview, then all groups are refreshed in dependency order without events. A circular
  /// definition surfaces as the wrapped exception, after HasCycle has been set on the affected
  /// groups.
  /// </summary>
  private void InitGroups()
  {
    logger.LogInformation("PreviewClass.InitGroups: {0}", Name);
    try
    {
      foreach (var group in Groups)
      {
        group.InitMemberList(this);
      }

      UpdateGroups(Groups, false);
    }
    catch (Exception ex)
    {
      var newMessage = "Error initializing preview: " + Name;
      LogUtils.Instance.SendErrorToLOR(logger, ex, newMessage);
      throw new Exception(newMessage, ex);
    }
  }

  #endregion

  #region Events

  /// <summary>
  /// Records the change time in UTC. Once initialized, it flags unsaved changes only when this
  /// preview belongs to the global collection; the flag is tested first, so the Contains lookup is
  /// skipped when it is already set. Handlers run after both updates.
  /// </summary>
  public virtual void OnPropsChanged(EventArgs e)
  {
    LastChangeTime = DateTime.UtcNow;
    if (initialized == true)
    {
      if (!PreviewCollections.Previews.UnsavedChanges && PreviewCollections.Previews.Contains(this))
      {
        PreviewCollections.Previews.UnsavedChanges = true;
      }
    }

    logger.LogDebug("PreviewClass.OnPropsChanged() " + Name);
    PropsChanged?.Invoke(this, e);
  }

  #endregion

  /// <summary>
  /// Reads child elements for as long as the reader sits on a start element. Props and groups are
  /// parsed from subtrees. LegacyMap entries are resolved against props already read, so they must
  /// follow the PropClass elements, and WriteXmlCollections writes them later. Returns the warning
  /// text, or null when nothing failed.
  /// </summary>
  public override string? ReadXmlCollections(XmlReader reader)
  {
    string? warnings = null;
    while (reader.IsStartElement())
    {
      switch (reader.Name)
      {
        case "PropClass":
          // Disposing the subtree reader leaves the outer reader on the element's end node, and
          // the Read at the bottom of the loop moves past it.
          using (var subReader = reader.ReadSubtree())
          {
            Props.ReadXmlObject(subReader);
          }
          break;
        case "PropGroup":
          using (var subReader = reader.ReadSubtree())
          {
            // Uses the field rather than Groups, so InitGroups is not triggered before all groups
            // are loaded.
            groups.ReadXmlObject(subReader);
          }
          break;
        case "LegacyMap":
          // Attempt to restore the link between the legacy name and original lor channel
          var legacyName = reader.GetAttribute("LegacyName");
          var deviceTypeStr = reader.GetAttribute("DeviceType");
          var networkStr = reader.GetAttribute("Network");
          var unitStr = reader.GetAttribute("Unit");
          var circuitStr = reader.GetAttribute("Circuit");
          var creatorStr = reader.GetAttribute("Creator");
          var sourceStr = reader.GetAttribute("Source");
          var propId = reader.GetAttribute("PropId");

          // Every attribute must be present and parse, and PropId must name a loaded prop;
          // otherwise the entry is dropped without a warning.
          if (!string.IsNullOrEmpty(legacyName)
              && Enum.TryParse<LORDeviceType>(deviceTypeStr, out var deviceType)
              && int.TryParse(networkStr, out var network)
              && int.TryParse(unitStr, out var unit)
              && int.TryParse(circuitStr, out var circuit)
              && Enum.TryParse<LegacyMappingCreator>(creatorStr, out var creator)
              && Enum.TryParse<LegacyMappingSource>(sourceStr, out var source)
              && !string.IsNullOrEmpty(propId))
          {
            var prop = Props.FindById(propId);
            if (prop != null)
            {
              // Unit and circuit are narrowed with unchecked casts, so numbers outside the byte or
              // short range wrap instead of failing.
              var firstChannel = new ChannelSettings(deviceType, network, (byte)unit, (short)circuit);
              var mapping = new LegacyMappingEntry(null, legacyName, source, firstChannel);
              mapping.MapToProp(prop, creator);
              LegacyMapping.Add(mapping);
            }
          }
          break;
        case "BackgroundImage":
          try
          {
            BackgroundImage = ImageInfo.LoadXML(reader, CancellationToken.None);
          }
          catch (Exception)
          {
            // Any failure becomes a warning instead of aborting the load; warnings is overwritten,
            // so only the last such message is returned.
            warnings = "Unable to read the embedded background image";
          }
          break;
      }

      reader.Read();
    }

    // Fires once, after the whole element list has been read.
    OnPropsChanged(EventArgs.Empty);
    return warnings;
  }


  /// <summary>
  /// Matches Tag case-insensitively using invariant rules; the result is an empty array when no
  /// prop matches.
  /// </summary>
  public PropClass[] GetPropsWithTag(string searchTag)
  {
    return Props.Where(p => p.Tag.Equals(searchTag, StringComparison.InvariantCultureIgnoreCase)).ToArray();
  }

  /// <summary>
  /// Reports the highest network and unit used by LorNetwork props. Each is maximised separately,
  /// so the two values may come from different props; both stay -1 when there are no such props.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public void GetMaxLorNetwork(out int maxNetwork, out int maxUnitNumber)
  {
    maxNetwork = -1;
    maxUnitNumber = -1;

    foreach (var prop in (from PropClass p in Props where p.DeviceType == LORDeviceType.LorNetwork select p))
    {
      prop.ChannelInfo.GetMaxNetwork(out var tmpNetwork, out var tmpUnitNumber);
      maxNetwork = Math.Max(maxNetwork, tmpNetwork);
      maxUnitNumber = Math.Max(maxUnitNumber, tmpUnitNumber);
    }
  }

  /// <summary>
  /// Sums each prop's channel count on the given network and unit.
  /// </summary>
  public int GetLorChannelCount(int network, int unitId)
  {
    var count = 0;
    foreach (var prop in Props)
    {
      count += prop.GetLorChannelCount(network, unitId);
    }

    return count;
  }

#pragma warning disable CS0618 // Type or member is obsolete
  /// <summary>
  /// Builds one PropWarnings entry per master prop, in Props order, adding RGB order, license and
  /// channel validity warnings, and records every licensed channel by its string form. Afterwards,
  /// each entry that uses a channel claimed by more than one entry gets a sharing warning.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public List<PropWarnings> GetPropWarnings(bool checkForLicenseIssues, ILORActivation activation)
  {
    var returnList = new List<PropWarnings>();
    // Maps a channel string to the entries using it; a list longer than one means the channel is
    // shared.
    var checkForDuplicates = new Dictionary<string, List<PropWarnings>>();

    foreach (var prop in MasterProps)
    {
      var warnings = new PropWarnings(prop) { FirstChannel = prop.FirstChannel.ToString() };
      returnList.Add(warnings);

      switch (prop.StringType)
      {
        case PropStringType.DumbRGB:
        case PropStringType.RGB:
          // The warning treats any negative color offset as an invalid color order.
          if (prop.OffsetR < 0 || prop.OffsetG < 0 || prop.OffsetB < 0)
          {
            warnings.Warnings.Add("\"" + prop.Name + "\" has an invalid RGB order. Go to the Prop Definition screen and re-save the prop.");
          }

          break;
        case PropStringType.DumbRGBW:
        case PropStringType.RGBW:
          if (prop.OffsetR < 0 || prop.OffsetG < 0 || prop.OffsetB < 0 || prop.OffsetW < 0)
          {
            warnings.Warnings.Add("\"" + prop.Name + "\" has an invalid RGBW order. Go to the Prop Definition screen and re-save the prop.");
          }

          break;
      }

      if (prop.DeviceType != LORDeviceType.None)
      {
        if (!activation.FeatureLevelSupportsDeviceType(prop.DeviceType))
        {
          warnings.Warnings.Add("\"" + prop.Name + "\" is assigned to a type of network which is not supported by your license level (" + prop.DeviceType + ").");
        }
        else
        {
          string? err = null;
          var nodeIdx = 0;
          // Scanning stops at the first error, so each prop gets at most one channel message.
          while (nodeIdx < prop.NodeList.Length && err == null)
          {
            var node = prop.NodeList[nodeIdx];
            for (var chanIdx = 0; chanIdx < node.ChannelCount && err == null; chanIdx++)
            {
              var channel = node.Channels[chanIdx];
              err = channel.CheckForInvalidValues();
              if (err == null)
              {
                // Only channels the license covers go into the duplicate map. Unsupported channels
                // are reported only when checkForLicenseIssues is set, and are otherwise skipped.
                if (activation.FeatureLevelSupportsChannel(channel.DeviceType, node.Channels[chanIdx].NetworkNumber, node.Channels[chanIdx].UnitNumber))
                {
                  var temp = channel.ChannelString(Channel2String);
                  if (!checkForDuplicates.TryGetValue(temp, out var val))
                  {
                    val = [];
                    checkForDuplicates.Add(temp, val);
                  }
                  val.Add(warnings);
                }
                else
                {
                  if (checkForLicenseIssues)
                  {
                    err = "Channel '" + channel + "' is not supported by your license level.";
                  }
                }
              }
            }

            nodeIdx++;
          }

          if (err != null)
          {
            warnings.Warnings.Add(err);
          }
        }
      }
    }

    foreach (var kvp in checkForDuplicates)
    {
      var list = kvp.Value;
      var count = list.Count;
      if (count > 1)
      {
        var channel = ChannelString2UserString(kvp.Key);
        foreach (var warnings in list)
        {
          // Each entry names one other sharer: the first in the list, or the second when the entry
          // is itself first. Example with A, B and C on one channel: A is told of B, while B and C
          // are told of A.
          var p = warnings == list[0] ? list[1] : list[0];
          if (count == 2)
          {
            warnings.Warnings.Add(channel + " is shared with " + p.Prop.Name);
          }
          else
          {
            // With more than two sharers, the text gives the count of others, count - 1, plus one
            // example name.
            var ps = channel + " is shared by " + (count - 1).Pluralize("other prop") + ", including " + p.Prop.Name;
            warnings.Warnings.Add(ps);
          }
        }
      }
    }

    return returnList;
  }
#pragma warning restore CS0618 // Type or member is obsolete

  /// <summary>
  /// Lazily yields every channel of the master props whose device type is neither None nor DMX, in
  /// prop and node order.
  /// </summary>
  public IEnumerable<ChannelStruct> GetPhysicalChannels()
  {
    foreach (var prop in MasterProps)
    {
      if (prop.DeviceType != LORDeviceType.None && prop.DeviceType != LORDeviceType.DMX)
      {
        foreach (var node in prop.NodeList)
        {
          foreach (var channel in node.Channels)
          {
            yield return channel;
          }
        }
      }
    }
  }

  /// <summary>
  /// Collects warnings not tied to one prop's channels: broken sub-prop links, group problems and
  /// duplicate names. Each group gets at most one message, chosen by the first failing check in
  /// this order: empty, cycle, mixed 'none' arrangement, then hidden props in a Preview
  /// arrangement.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public List<string> GetOtherWarnings()
  {
    var returnList = new List<string>();
    foreach (var prop in SubProps)
    {
      var masterProp = Props.FindById(prop.MasterPropId);
      // A sub-prop whose master is missing or is itself a sub-prop is invalid; channel matching is
      // checked only when the master is valid.
      if (masterProp == null || masterProp.IsSubProp)
      {
        returnList.Add(prop.Name + " has an invalid master prop");
      }
      else if (!masterProp.HasAllChannels(prop))
      {
        returnList.Add(prop.Name + " does not match the channels in its master prop");
      }
    }

    foreach (var group in Groups)
    {
      if (group.MemberList.Count == 0)
      {
        returnList.Add("Group '" + group.Name + "' has no members");
      }
      else if (group.HasCycle)
      {
        returnList.Add("Group '" + group.Name + "' has a circular definition");
      }
      else if (!group.IsGroupNone && group.HasGroupNone)
      {
        returnList.Add(
          "Group '" + group.Name + "' has a member that is a group with arrangement 'none'. Only groups with arrangement 'none' can have members that are groups with arrangement 'none'.");
      }
      else if (group.Arrangement == PropGroupArrangement.Preview)
      {
        var hiddenProps = string.Join(", ", group.PropList.Where(p => p.TotalBulbs == 0).Select(p => p.Name));
        if (!string.IsNullOrEmpty(hiddenProps))
        {
          returnList.Add($"Group '{group.Name}' has arrangement 'Preview' but contains the following props which are hidden: {hiddenProps}");
        }
      }
    }

    // Names are grouped with ordinal, case-sensitive equality, so 'Tree' and 'tree' are not
    // flagged.
    foreach (var name in Props.GroupBy(p => p.Name).Where(group => group.Count() > 1).Select(group => group.Key))
    {
      returnList.Add("The name '" + name + "' is used for more than one prop");
    }

    foreach (var name in Groups.GroupBy(p => p.Name).Where(group => group.Count() > 1).Select(group => group.Key))
    {
      returnList.Add("The name '" + name + "' is used for more than one group");
    }

    return returnList;
  }

  /// <summary>
  /// Sets network and unit on one prop, or on every prop in a group's PropList, and returns how
  /// many props were changed; 0 means the id matched neither. When the id matches both a prop and a
  /// group, the prop wins.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public int SetLorUnitId(string propOrGroupId, int network, int unit)
  {
    var prop = Props.FindById(propOrGroupId);
    var group = Groups.FindById(propOrGroupId);
    var updateList = new List<PropClass>();

    if (prop != null)
    {
      updateList.Add(prop);
    }
    else if (group != null)
    {
      updateList.AddRange(group.PropList);
    }
    else
    {
      return 0;
    }

    foreach (var p in updateList)
    {
      p.SetLorNetwork(network);
      p.SetLorUnitId(unit);
    }

    return updateList.Count;
  }

  /// <summary>
  /// Lazily yields one row per ChannelList range of each prop that passes the filter;
  /// LORDeviceType.None means no filter. Only LorNetwork and E131 rows get Network and
  /// ChannelRange, and other types leave them unset.
  /// </summary>
  public IEnumerable<StringSummaryEntry> GetStringSummary(LORDeviceType deviceTypeFilter)
  {
    foreach (var prop in Props)
    {
      if ((deviceTypeFilter == LORDeviceType.None || prop.DeviceType == deviceTypeFilter))
      {
        // Gather some basic information about this prop entry first
        var masterPropName = string.Empty;
        if (!string.IsNullOrEmpty(prop.MasterPropId))
        {
          var masterProp = Props.FindById(prop.MasterPropId);
          // A master id that no longer resolves shows as "<invalid>"; props without a master id
          // keep an empty string.
          masterPropName = masterProp?.Name ?? "<invalid>";
        }

        // We will create one row for each contiguous line of channels in a prop
        for (var X = 0; X < prop.ChannelInfo.ChannelList.Count; X++)
        {
          // ItemNumber is the 1-based range index right-aligned to three characters, so the second
          // range shows as "  2".
          var entry = new StringSummaryEntry(prop)
          {
            ItemNumber = $"{(X + 1),3}",
            MasterProp = masterPropName,
            Tag = prop.Tag
          };

          var channel = prop.ChannelInfo.ChannelList[X];
          switch (prop.DeviceType)
          {
            case LORDeviceType.LorNetwork:
              // Network 0 is labeled " Regular"; every other network uses its configured name.
              entry.Network = channel.LorNetwork == 0 ? " Regular" : NetworkPreferences.Instance.GetLorNetName(channel.LorNetwork);
              // Units print as two hex digits and the start circuit is padded to three. Across
              // units a range reads "Unit 01 Ch   1 - Unit 02 Ch 16"; within one unit only the end
              // circuit is appended, as "Unit 01 Ch   1 - 16".
              var rangeStart = $"Unit {channel.StartUnitUniv:X2} Ch {channel.StartCircuit,3}";
              if (channel.StartUnitUniv != channel.EndUnitUniv)
              {
                entry.ChannelRange = rangeStart + $" - Unit {channel.EndUnitUniv:X2} Ch {channel.EndCircuit}";
              }
              else if (channel.StartCircuit != channel.EndCircuit)
              {
                entry.ChannelRange = rangeStart + " - " + channel.EndCircuit;
              }
              else
              {
                entry.ChannelRange = rangeStart;
              }
              break;
            case LORDeviceType.E131:
              entry.Network = "Universe";
              // Same layout as the LorNetwork case, except that universes print in decimal padded
              // to three.
              rangeStart = $"Univ {channel.StartUnitUniv,3} Ch {channel.StartCircuit,3}";
              if (channel.StartUnitUniv != channel.EndUnitUniv)
              {
                entry.ChannelRange = rangeStart + $" - Univ {channel.EndUnitUniv,3} Ch {channel.EndCircuit}";
              }
              else if (channel.StartCircuit != channel.EndCircuit)
              {
                entry.ChannelRange = rangeStart + " - " + channel.EndCircuit;
              }
              else
              {
                entry.ChannelRange = rangeStart;
              }
              break;
          }
          entry.Color = channel.ColorName;
          yield return entry;
        }
      }
    }
  }

  /// <summary>
  /// Builds a new prop with an Advanced shape that copies the source's settings and layout, named
  /// uniquely from the source name plus "-Advanced". The result is initialized but not added to
  /// Props.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public PropClass CopyPropToAdvancedShape(PropClass sourceProp)
  {
    var name = Props.CreateUniqueName(sourceProp.Name + "-Advanced");
    var dest = new PropClass(null)
    {
      Name = name,
      StringType = sourceProp.StringType,
      BulbShape = sourceProp.BulbShape,
      PreviewBulbSize = sourceProp.PreviewBulbSize,
      EffectBulbSize = sourceProp.EffectBulbSize,
      ShapeName = ShapeType.Advanced.ToString(),
      DeviceType = sourceProp.DeviceType,
      MaxChannels = sourceProp.MaxChannels,
      IndividualChannels = sourceProp.IndividualChannels,
      SeparateIds = sourceProp.SeparateIds,
      ChannelGrid = sourceProp.ChannelGrid
    };

    if (dest.ShapeObject is ShapeAdvanced shape)
    {
      // If the source shape is ShapeCustom use its grid information
      // because it is more precise than using the ScreenPoints
      if (sourceProp.ShapeObject is ShapeCustom sourceShape)
      {
        sourceShape.CustomGrid.CopyTo(shape.CustomGrid);
      }
      else if (sourceProp.ShapeObject != null)
      {
        // Holds the lowest pixel number seen on each string, or -1 until one is seen; subtracting
        // it makes the numbering on every string start at 1.
        var stringOffsets = new int[sourceProp.ShapeObject.NodesPerString.Count];
        for (var X = 0; X < stringOffsets.Length; X++)
        {
          stringOffsets[X] = -1;
        }

        // Map out the locations of the nodes, and determine the first pixel number on each
        // of the strings (which is usually 0). While we are doing this, we build a list of the
        // lines, which is a list of list (of nodes) that make up the lines, in the stringOrder
        var nodeGrid = new PropNodeClass[sourceProp.BufferWi, sourceProp.BufferHt];
        // Places each node at its buffer cell; a later node in the same cell replaces an earlier
        // one in the grid.
        foreach (var node in sourceProp.NodeList)
        {
          nodeGrid[node.BufferX, node.BufferY] = node;
          if (node.StringNum < stringOffsets.Length)
          {
            stringOffsets[node.StringNum] = stringOffsets[node.StringNum] < 0
              ? node.PixelNumber
              : Math.Min(stringOffsets[node.StringNum], node.PixelNumber);
          }
        }

        var gridLines = new List<string>();
        var nodeOrder = new Dictionary<int, PropNodeClass>();

        // Rows are emitted from the highest y down, so the first text row is the top of the prop;
        // cells with no node are 0.
        for (var y = sourceProp.BufferHt - 1; y >= 0; y--)
        {
          var line = new List<int>();
          for (var x = 0; x < sourceProp.BufferWi; x++)
          {
            var nodeChannel = 0;
            var node = nodeGrid[x, y];
            if (node != null && node.StringNum < stringOffsets.Length)
            {
              // The code is the string number times 1000 plus the 1-based pixel within the string:
              // string 2, pixel 5, offset 0 gives 2006. Codes stay distinct only while each string
              // spans fewer than 1000 pixels.
              nodeChannel = node.StringNum * 1000 + node.PixelNumber - stringOffsets[node.StringNum] + 1;
              nodeOrder[nodeChannel] = node; // This makes it easier to create the linepoints
            }
            line.Add(nodeChannel);
          }

          gridLines.Add(string.Join(",", line));
        }


        shape.CustomGrid.Height = sourceProp.BufferHt;
        shape.CustomGrid.Width = sourceProp.BufferWi;
        // The grid size is set first; cells are joined with commas and rows with semicolons.
        shape.CustomGrid.SetGrid(string.Join(";", gridLines));

        // Create the linepoints

        var sortedKeys = nodeOrder.Keys.ToList();

        // Sorting the codes orders the line points by string, then by pixel, so the outline
        // follows the wiring order; each node adds all of its screen points.
        sortedKeys.Sort();

        foreach (var key in sortedKeys)
        {
          if (nodeOrder.TryGetValue(key, out var node))
          {
            foreach (var pt in node.ScreenCoords)
            {
              shape.AddLinePoint(pt.ScreenX, pt.ScreenY);
            }
          }
        }
      }
    }

    dest.Init(); // init wants at least one shapePoint, which GetDefaultShape will take care of if we defer the init until here

    return dest;
  }

  #region XmlSerializable

  /// <summary>
  /// Writes props, then groups, then legacy maps, then the background; ReadXmlCollections relies on
  /// this order to resolve maps against props already loaded.
  /// </summary>
  public override void WriteXmlCollections(XmlWriter writer, LORResult result)
  {
    Props.WriteXml(writer, PropClass.XmlProperties, result);
    Groups.WriteXml(writer, PropGroup.XmlProperties, result);

    // Write out legacy channel mappings as well
    foreach (var mapping in LegacyMapping)
    {
      // Only write valid mappings
      if (mapping.PreviewProp != null)
      {
        // The attributes mirror those parsed in ReadXmlCollections, and enums are written by name
        // so Enum.TryParse can read them back.
        writer.WriteStartElement("LegacyMap");

        writer.WriteAttributeString("LegacyName", mapping.LegacyName);
        writer.WriteAttributeString("DeviceType", mapping.FirstChannel.DeviceType.ToString());
        writer.WriteAttributeString("Network", mapping.FirstChannel.NetworkNumber.ToString());
        writer.WriteAttributeString("Unit", mapping.FirstChannel.UnitNumber.ToString());
        writer.WriteAttributeString("Circuit", mapping.FirstChannel.Circuit.ToString());
        writer.WriteAttributeString("Creator", mapping.Creator.ToString());
        writer.WriteAttributeString("Source", mapping.Source.ToString());
        writer.WriteAttributeString("PropId", mapping.PreviewProp.Id);

        writer.WriteEndElement();
      }
    }

    if (BackgroundImage != null)
    {
      try
      {
        writer.WriteStartElement("BackgroundImage");
        // The embedded image is stored as base64 of its raw bytes.
        writer.WriteBase64(BackgroundImage.RawBytes, 0, BackgroundImage.RawBytes.Length);
        writer.WriteEndElement();
      }
      catch (Exception ex)
      {
        // Suppress the exception but let the user know that their background image won't
        // be saved with the preview
        LogUtils.Instance.SendErrorToLOR(logger, ex, nameof(WriteXmlCollections) + "/BackgroundImage");
        // The save continues, and the warning goes into the caller's result.
        result.AddWarning("Unable to save the embedded background image");
      }
    }
  }

  #endregion

  /// <summary>
  /// Copies a group under a unique name, cloning each member prop and nested group once. copyDict
  /// maps original ids to their copies, so repeated members share one copy. The copies are not
  /// added to Props or Groups here, and sourceGroup itself is not entered in copyDict.
  /// </summary>
  public PropGroup CloneGroup(PropGroup sourceGroup, string newName, Dictionary<string, PropOrGroupBase> copyDict)
  {
    // Create our new group
    var propGroup = (sourceGroup.Clone(true) as PropGroup)
                    ?? throw new ApplicationException("Unable to copy " + sourceGroup.Name);

    // Nested groups are passed their own names, so each also gets a unique variant of its name.
    propGroup.Name = Groups.CreateUniqueName(newName);

    // get a list of PropOrGroupBase items we need to clone and their new memberships
    var members = new List<PropGroupMember>();

    foreach (var member in sourceGroup.MemberList)
    {
      // If the clone dictionary already has a version, we don't need to make a new copy
      var memberId = member.PropOrGroup.Id;
      // copyDict is shared across the recursion, so a prop or group that appears several times is
      // cloned once, and each later membership links to that copy.
      if (copyDict.TryGetValue(memberId, out var existingCopy))
      {
        members.Add(new PropGroupMember(existingCopy, member.Orientation, member.Top, member.Left));
      }
      else
      {
        if (member.PropOrGroup is PropClass propClass)
        {
          var newProp = (propClass.Clone(true) as PropClass)
                        ?? throw new ApplicationException("Unable to copy " + propClass.Name);
          newProp.Name = Props.CreateUniqueName(propClass.Name);
          copyDict.Add(memberId, newProp);
          members.Add(new PropGroupMember(newProp, member.Orientation, member.Top, member.Left));
        }
        else if (member.PropOrGroup is PropGroup memberGroup)
        {
          var newGroup = CloneGroup(memberGroup, memberGroup.Name, copyDict);
          copyDict.Add(memberId, newGroup);
          members.Add(new PropGroupMember(newGroup, member.Orientation, member.Top, member.Left));
        }
      }
    }

    // Memberships are rebuilt to point at the copies, keeping each member's orientation and
    // position, and the group is then refreshed without events.
    propGroup.ResetMembership(members);
    propGroup.UpdateGroup(false);

    CloneMotionRows(sourceGroup.MotionRowDefaults, propGroup.MotionRowDefaults);

    return propGroup;
  }

  /// <summary>
  /// Empties destRows, then appends a clone of every source row in order.
  /// </summary>
  public static void CloneMotionRows(List<MotionRowDefault> sourceRows, List<MotionRowDefault> destRows)
  {
    destRows.Clear();
    foreach (var row in sourceRows) //copy MotionRows belonging to the group to be cloned
    {
      destRows.Add(row.Clone(true));
    }
  }

  /// <summary>
  /// Clearing both the image and the file name makes HasBackground false.
  /// </summary>
  public void ClearBackground()
  {
    BackgroundImage = null;
    BackgroundFile = string.Empty;
  }

  /// <summary>
  /// Maps each channel string to the master props using it, in encounter order. A prop appears once
  /// per node channel, so a prop that uses a channel twice is listed twice.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public Dictionary<string, LinkedList<PropClass>> GetPreviewChannels()
  {
    var returnValue = new Dictionary<string, LinkedList<PropClass>>();

    foreach (var prop in MasterProps)
    {
      foreach (var node in prop.NodeList)
      {
        for (var X = 0; X < node.Channels.Length; X++)
        {
          // Don't count channels without a device type in the preview check
          if (node.Channels[X].DeviceType != LORDeviceType.None)
          {
            var channel = node.Channels[X].ChannelString(Channel2String);
            if (!returnValue.TryGetValue(channel, out var val))
            {
              val = [];
              returnValue.Add(channel, val);
            }
            val.AddLast(prop);
          }
        }
      }
    }

    return returnValue;
  }

  /// <summary>
  /// Finds the largest axis-aligned area free of props. Preview coordinates -1..1 map to cells
  /// 0..granularity, with anything outside clamped to the edge cells. Each grid row then feeds a
  /// histogram of free cells to LargestRectangularAreaInHistogram, and the best rectangle is mapped
  /// back to preview coordinates.
  /// </summary>
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  public SKRect MaxEmptyRect(int granularity = 50)
  {
    // Fill in the locations of each prop into a granularized grid
    var maxGrid = granularity - 1;
    var midPoint = granularity / 2.0f;
    var boolPoints = new bool[granularity, granularity];

    foreach (var p in Props)
    {
      // Left and bottom truncate, while right and top add .999 before truncating, so partly
      // covered cells count as covered. Example at granularity 50: BoundaryLeft -0.5 gives cell
      // 12, and BoundaryRight 0.1 gives 27.5 + .999, truncated to 28.
      var lft = Math.Max(0, Math.Min(maxGrid, (int)((p.BoundaryLeft + 1.0f) * midPoint)));
      var btm = Math.Max(0, Math.Min(maxGrid, (int)((p.BoundaryBottom + 1.0f) * midPoint)));

      var rgt = Math.Max(0, Math.Min(maxGrid, (int)(((p.BoundaryRight + 1.0f) * midPoint) + .999f)));
      var top = Math.Max(0, Math.Min(maxGrid, (int)(((p.BoundaryTop + 1.0f) * midPoint) + .999f)));

      for (var X = lft; X <= rgt; X++)
      {
        for (var Y = btm; Y <= top; Y++)
        {
          // Rows are indexed by Y and columns by X, so each grid row is one horizontal band,
          // counting up from the bottom.
          boolPoints[Y, X] = true;
        }
      }
    }

    // Now that we MarkedDiscretizedGrid we find the max rectangular
    // area of unmarked grid cells

    // Adapted from https://www.geeksforgeeks.org/maximum-size-rectangle-binary-sub-matrix-1s/
    var histogram = new int[granularity];

    // initialize max area
    var maxArea = new HistogramArea();
    var maxRow = 0;

    // Calculates area for each row and tracks the maximum
    for (var i = 0; i < granularity; i++)
    {
      for (var j = 0; j < granularity; j++)
      {
        // Reset the histogram if we are on a prop
        if (boolPoints[i, j])
        {
          // histogram[j] holds how many unmarked cells are stacked in column j up to row i. A
          // marked cell breaks the run, so the histogram bar drops back to zero.
          histogram[j] = 0;
        }
        else
        {
          // Update the histogram
          histogram[j]++;
        }
      }

      // The histogram at row i describes the free runs that end at row i, so this is the largest
      // free rectangle whose highest row is i.
      var rowArea = LargestRectangularAreaInHistogram(histogram);
      // Strictly greater, so when areas tie the earliest row wins. maxRow records the row where
      // the winning rectangle ends.
      if (rowArea.Area > maxArea.Area)
      {
        maxRow = i;
        maxArea = rowArea;
      }
    }

    // Converts grid cells back to preview units. The rectangle covers rows (maxRow + 1 -
    // Height) to maxRow, and dividing by midPoint and subtracting 1 undoes the mapping.
    // Example: Left 10, Width 5 at granularity 50 gives left -0.6 and width 0.2.
    var firstRow = maxRow + 1 - maxArea.Height;  // top of the boundary
    var left = maxArea.Left / midPoint - 1;
    var bottom = firstRow / midPoint - 1;

    var width = maxArea.Width / midPoint;
    var height = maxArea.Height / midPoint;

    // SKRect takes left, top, right, bottom, so top receives the larger y, bottom + height. When
    // no cell is free, the area stays 0 and the result is a zero-size rectangle near the
    // bottom-left corner.
    return new SKRect(left, bottom + height, left + width, bottom);
  }

  // https://www.geeksforgeeks.org/largest-rectangle-under-histogram/
  [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
  private static HistogramArea LargestRectangularAreaInHistogram(int[] hist)
  {
    // The stack holds indices of bars with non-decreasing heights. When a lower bar arrives,
    // taller bars are popped, and each becomes the height of a rectangle spanning from just past
    // the bar below it to idx - 1. Example [2,1,2]: popping index 0 gives area 2, and the final
    // pops give 2 and then 3, so the result is Left 0, Width 3, Height 1.
    var stack = new Stack<int>();

    var maxArea = new HistogramArea();

    var idx = 0;
    while (idx < hist.Length)
    {
      if (stack.Count == 0 || hist[stack.Peek()] <= hist[idx])
      {
        stack.Push(idx++);
      }
      else
      {
        var top = stack.Pop();
        // With the stack empty, the popped bar is the lowest so far, so its rectangle reaches back
        // to column 0.
        var left = stack.Count == 0 ? 0 : stack.Peek() + 1;
        var width = stack.Count == 0 ? idx : idx - left;
        var height = hist[top];
        var area = height * width;

        // The strict comparison keeps the first rectangle found among equal areas.
        if (maxArea.Area < area)
        {
          maxArea = new HistogramArea(left, width, height);
        }
      }
    }

    // Now pop the remaining bars from stack and calculate area
    while (stack.Count > 0)
    {
      // Bars left on the stack extend to the right end, since idx now equals hist.Length.
      var top = stack.Pop();
      var left = stack.Count == 0 ? 0 : stack.Peek() + 1;
      var width = stack.Count == 0 ? idx : idx - left;
      var height = hist[top];
      var area = height * width;

      if (maxArea.Area < area)
      {
        maxArea = new HistogramArea(left, width, height);
      }
    }

    return maxArea;
  }

  /// <summary>
  /// A rectangle in grid cells: Left is its first column, and Area is computed once from Width and
  /// Height. The default value has every member at 0, and MaxEmptyRect uses it as its starting
  /// best.
  /// </summary>
  private readonly struct HistogramArea
  {
    public HistogramArea(int left, int width, int height)
    {
      Area = width * height;
      Left = left;
      Width = width;
      Height = height;
    }

    public int Area { get; }
    public int Left { get; }
    public int Width { get; }
    public int Height { get; }
  }
}
