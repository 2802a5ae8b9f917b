using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.LightBulbs;
using ZenriVel.DotNetShared.OS.Interfaces;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using SkiaSharp;

namespace ZenriVel.Preview;

/// <summary>
///     This object definition is far simpler than  the actual prop object, but serves most of the same purpose and
///     is somewhat compatible with the .net version of the code. This will load and save the xml String files.
///     The .net version stores String as items, but the shape information is indirectly stored as a name for the
///     predefined shapes.
/// </summary>
[Obfuscation(Exclude = true)]
public class PropClass : PropOrGroupBase, IComparable<PropClass>
{
    public const int MaxPreviewBulbSize = 100;

    public const int PreviewBulbSizeDefault = 2;

    public static readonly PropertyInfo[] XmlProperties = XmlUtils.GetPublicProperties(typeof(PropClass));

    private const string ChannelAliasXmlTag = "ChannelAlias";

    private const string ShapeXmlTag = "shape";

    private static readonly List<string> ShapeParmNames = new List<string>();

    public static readonly LightType[] LightTypes = new[]
    {
        new LightType("Traditional: Multicolor string 1 channel", PropStringType.Traditional, PropTraditionalType.Multicolor_string_1_ch),
        new LightType("Traditional: Channel per color", PropStringType.Traditional, PropTraditionalType.Channel_per_color),
        new LightType("Dumb RGB", PropStringType.DumbRGB, PropTraditionalType.Multicolor_string_1_ch),
        new LightType("Dumb RGBW", PropStringType.DumbRGBW, PropTraditionalType.Multicolor_string_1_ch),
        new LightType("Pixels RGB", PropStringType.RGB, PropTraditionalType.Multicolor_string_1_ch),
        new LightType("Pixels RGBW", PropStringType.RGBW, PropTraditionalType.Multicolor_string_1_ch)
    };

    private static readonly SKColor WarmWhite = new SKColor(255, 255, 128);

    private static readonly SKColor Pink = new SKColor(255, 128, 192);

    private static readonly SKColor Teal = new SKColor(0, 255, 255);

    private readonly Microsoft.Extensions.Logging.ILogger logger;

    private readonly object shapeInitLock = new();

    // ChannelName is not saved/serialized but can be generated from a .lms/LOR-Editor.exe file
    private readonly Dictionary<SKPointI, string> channelAliasDictionary = new();

    // optimization optionals that need to be updated when nodes are added
    private string channelGrid;

    private int lastChannelsPerNode = -1;

    private int lastNodeCount = -1;

    private DimmingCurve dimmingCurve;

    private int previewBulbSize = PreviewBulbSizeDefault;

    // ShapeObject, Top, Bottom ... depend on each other and must not change until initialized
    private string shapeString;

    private string rgbOrderValue = "RGB order";
    
    private PropStringType stringTypeValue;

    private float boundaryBottom;
    private float boundaryLeft;
    private float boundaryRight;
    private float boundaryTop;

    private bool isVisible;

    private PropNodeClass firstNode;

    private ImmutableArray<PropNodeClass>? nodeArray;

    private int shapeInitStatus;
    
    /// <summary>
    ///     Used to create a new file.
    /// </summary>
    public PropClass(string newid = null) : base(newid)
    {
        // The logger comes from the shared log factory rather than constructor injection.
        logger = DotNetShared.Global.LogFactory.CreateLogger<PropClass>();

        dimmingCurve = PreviewCollections.DimmingCurves.GetCurve(DimmingCurveCollection.DefaultCurveName);

        OffsetR = 0;
        OffsetG = 1;
        OffsetB = 2;
        OffsetW = 3;
        // The boundaries are set to -1 because no shape exists yet.
        UpdateScreenCoordinates(null);

        PreviewBulbSize = PreviewBulbSizeDefault;
        EffectBulbSize = 1f;
        BulbShape = PropBulbShapes.Circle_LOR;
        CustomBulbColor = Global.Services.GetRequiredService<ISettings>().DefaultCustomBulbColor;

        Opacity = 255;
        // The prop list starts with this prop as entry 0, which ResetPropList keeps.
        PropListProtected.Clear();
        PropListProtected.Add(this);
    }

    public PropChannelInfo ChannelInfo { get; } = new();

    /// <summary>
    /// is this node connected to possibly adjustable dimming curve
    /// </summary>
    public bool MasterDimmable
    {
        get;
        set;

    } = true;

    public string StartLocation { get; set; } = string.Empty;

    public List<StringColorEntry> TraditionalColorList { get; } = new();

    public static PropClass CreateSquareMatrix(string name, int size)
    {
        PropClass prop = new(null)
        {
            Name = name,
            StringType = PropStringType.RGB,
            ShapeName = "Matrix-Vertical-Rectangle",
        };
        // The size is applied to a shape created by the ShapeName setter; if the registered type
        // is not ShapeMatrix, the prop keeps its default size.
        if (prop.ShapeObject is ShapeMatrix shape)
        {
            shape.StringCount.Value = size;
            shape.LightsPerString.Value = size;
            shape.FoldCount.Value = 0;
        }
        prop.StartLocation = "TopLeft";
        prop.EffectBulbSize = 2f;
        // Init parses channels only after the shape and string type are set, because both decide
        // the channel count.
        prop.Init();
        return prop;
    }

    [XmlIgnore]
    public override int BufferHt
    {
        get
        {
            // The first caller to flip shapeInitStatus from 0 to 1 builds the nodes; later callers
            // skip the rebuild even while it is still running, so a concurrent reader can see
            // boundaries from before the build finishes.
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }
            return ShapeObject?.BufferHt ?? 0;
        }
    }

    [XmlIgnore]
    public override int BufferWi
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }
            return ShapeObject?.BufferWi ?? 0;
        }
    }

    public override float BoundaryBottom
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }

            return boundaryBottom;
        }
    }

    public override float BoundaryLeft
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }

            return boundaryLeft;
        }
    }

    public override float BoundaryRight
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }

            return boundaryRight;
        }
    }

    public override float BoundaryTop
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }

            return boundaryTop;
        }
    }

    public override bool IsVisible
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                UpdateShape();
            }

            return isVisible;
        }
    }

    public PropBulbShapes BulbShape { get; set; }

    public string ChannelGrid 
    {
        // An empty or null pending grid string falls back to a fresh serialization of the current
        // channel entries.
        get => channelGrid is { Length: > 0 } ? channelGrid : ChannelInfo.SerializeChannelEntries();
        set => channelGrid = value;
    }

    /// <summary>
    /// Returns all output channels for this prop
    /// </summary>
    public IEnumerable<ChannelStruct> AllChannels
    {
        get
        {
            foreach (var node in NodeList)
            {
                foreach (var chan in node.Channels)
                {
                    yield return chan;
                }
            }
        }
    }

    /// <summary>
    /// Comment description for this prop
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// The color associated with bulb shaped 'custom' - same color for any traditional 'custom' colors
    /// </summary>
    public SKColor CustomBulbColor { get; set; }

    public override SKSize DefaultSize => ShapeObject?.DefaultSize ?? new SKSize(1,1);

    public LORDeviceType DeviceType
    {
        get => ChannelInfo.DeviceType;
        set => ChannelInfo.DeviceType = value;
    }

    public string DimmingCurveName
    {
        get => dimmingCurve.Name;
        set => dimmingCurve = PreviewCollections.DimmingCurves.GetCurve(value);
    }

    [XmlIgnore, Obsolete("use MaxChannels")]
    public int DmxChannels
    {
        get => MaxChannels;
        set => MaxChannels = value;
    }

    /// <summary>
    /// Used to provide a GUI-friendly interface for starting a prop's channel list
    /// </summary>
    public ChannelStruct FirstChannel
    {
        get
        {
            if (FirstNode is {ChannelCount: > 0})
            {
                return FirstNode.Channels[0];
            }

            return new ChannelStruct(DeviceType);
        }
    }

    /// <summary>
    /// gets the first node of the prop
    /// </summary>
    public PropNodeClass FirstNode
    {
        get
        {
            // Same lazy-build guard as the other getters, except this one also stores the node
            // array; the boundary getters call UpdateShape, which does the same.
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                nodeArray = InitShape();
            }

            return this.firstNode;
        }
    }

    /// <summary>
    /// The prop's nodes, built on first use like FirstNode.
    /// </summary>
    public ImmutableArray<PropNodeClass> NodeList
    {
        get
        {
            if (Interlocked.Exchange(ref shapeInitStatus, 1) == 0)
            {
                nodeArray = InitShape();
            }

            return nodeArray ?? ImmutableArray<PropNodeClass>.Empty;
        }
    }

    /// <summary>
    /// If true, then the prop has moved, BUT you should only use the it to just forward move commands to the props
    /// used in the layout. It could mess up edit/snap to grid, etc...
    /// </summary>
    [XmlIgnore]
    public bool HasMoved { get; private set; }

    /// <summary>
    ///  If true, then the prop has scaled, BUT you should only use the it to just forward scale commands to the props
    ///  used in the layout. It could mess up edit/snap to grid, etc...
    /// </summary>
    [XmlIgnore]
    public bool HasScaled { get; private set; }

    public bool IndividualChannels { get; set; }

    public override int IntensityEntrySize => TotalChannels;

    /// <summary>
    /// A bundle is a channel-per-color traditional string with more than one color.
    /// </summary>
    public bool IsBundle => StringType == PropStringType.Traditional &&
        TraditionalType == PropTraditionalType.Channel_per_color
        && TraditionalColorList.Count > 1;

    public override bool IsGroupNone => false;

    public bool IsRgbPixels => StringType is PropStringType.RGB or PropStringType.RGBW;

    public override bool CanHaveMotionRows => NodeCount > 1 || IsRgbPixels;

    public override bool CreateDefaultMotionRow => IsRgbPixels;

    public override bool IsSubProp => !string.IsNullOrEmpty(MasterPropId);

    public bool IsTraditional => StringType == PropStringType.Traditional;

    // remember the sequence method from the file that we just loaded - we'll need it later in prop conversion
    public string LegacySequenceMethod { get; private set; }

    public int MaxChannels
    {
        get => ChannelInfo.MaxChannels;
        set => ChannelInfo.MaxChannels = value;
    }

    public override int NodeCount => NodeList.Length;

    public string NodeDescription => StringType switch
    {
        PropStringType.RGB => "each node is an RGB Pixel",
        PropStringType.RGBW => "each node is an RGBW Pixel",
        PropStringType.DumbRGB => "each node is a Dumb RGB flood or string",
        PropStringType.DumbRGBW => "each node is a Dumb RGBW flood or string",
        PropStringType.Traditional => (IsBundle ? "each node is a bundle of " + TraditionalColorList.Count + " strings" : "each node is a string"),
        _ => StringType.ToString()
    };

    public override IEnumerable<IPropOrGroupNode> NodeListGeneric => NodeList;

    /// <summary>
    /// Update the shape information immediately
    /// (XmlStringFile will need to do this to renumber channels for LOR editor
    /// </summary>
    internal void UpdateShape()
    {
        nodeArray = InitShape();
    }

    private ImmutableArray<PropNodeClass> InitShape()
    {
        // InitShape writes firstNode and the boundary fields as side effects, so the lock keeps
        // two rebuilds from interleaving those writes.
        lock (shapeInitLock)
        {
            var resultList = new PropNodeCollection();
            ShapeObject?.InitShape(resultList);
            // Boundaries, visibility and TotalBulbs are recalculated from the fresh node list
            // before it is published.
            UpdateScreenCoordinates(resultList.Nodes);
            this.firstNode = resultList.FirstNode;

            return ImmutableArray.CreateRange(resultList.Nodes);
        }
    }

    [XmlIgnore]
    public int OffsetR { get; private set; }

    [XmlIgnore]
    public int OffsetG { get; private set; }

    [XmlIgnore]
    public int OffsetB { get; private set; }

    [XmlIgnore]
    public int OffsetW { get; private set; }

    public byte Opacity { get; set; }

    public int PreviewBulbSize
    {
        get { return previewBulbSize; }
        set
        {
            // Clamped to 1..MaxPreviewBulbSize; for example 0 becomes 1 and 250 becomes 100.
            previewBulbSize = Math.Max(1, Math.Min(MaxPreviewBulbSize, value));
        }
    }

    public string RgbOrder
    {
        get => rgbOrderValue;
        [param: AllowNull]
        set {
            // A null value falls back to the first choice in the list.
            rgbOrderValue = value ?? ColorUtils.RGBColorOrderChoices[0];
            // Short forms like "GRB" or "GRBW" are normalized to "GRB order" so the stored value
            // has one format.
            if (rgbOrderValue.Length <= 4)
            {
                rgbOrderValue += " order";
            }
            UpdateRgbOffsets();
        }
    }

    public string RgbShortOrder
    {
        get
        {
            var shortOrder = RgbOrder.Replace(" order", "");
            // Dumb RGBW with a three-letter order gets a white channel appended last, for example
            // "RGB" becomes "RGBW".
            if (StringType == PropStringType.DumbRGBW && shortOrder.Length == 3)
            {
                shortOrder += "W";
            }

            return shortOrder;
        }
    }

    /// <summary>
    /// which submodel id?
    /// </summary>
    public string MasterPropId { get; set; }

    public bool SeparateIds { get; set; }

    [XmlIgnore]
    public string ShapeName
    {
        get => shapeString;
        set
        {
            if (value != shapeString)
            {
                // Old shape names without the rectangle suffix map onto the current matrix shapes.
                var updatedShapeString = value switch
                {
                    "Matrix-Horizontal" or "Line-Horizontal" => "Matrix-Horizontal-Rectangle",
                    "Matrix-Vertical" or "Line-Vertical" => "Matrix-Vertical-Rectangle",
                    _ => value,
                };

                shapeString = updatedShapeString;
                // Assigning a new name replaces the shape object with a fresh instance; an unknown
                // or null name throws and leaves no new shape object.
                if (shapeString != null && PreviewCollections.Shapes.TryGetValue(shapeString, out var shape))
                {
                    ShapeObject = Activator.CreateInstance(shape, this) as ShapeBase;
                }
                else
                {
                    // The bad name has already been stored in shapeString at this point.
                    throw new Exception("Invalid shape name \"" + shapeString + "\" is assigned to prop " + base.Name);
                }
            }
        }
    }

    [XmlIgnore]
    public ShapeBase ShapeObject { get; private set; }

    /// <summary>
    /// Used to show a GUI-friendly description of how the pixel groups are set up.
    /// </summary>
    public string StringDescription => StringType switch
    {
        PropStringType.RGB => "RGB Pixels (" + RgbOrder.Replace("_", " ") + ")",
        PropStringType.RGBW => "RGBW Pixels (" + RgbOrder.Replace("_", " ") + ")",
        PropStringType.DumbRGB => "Dumb RGB (" + RgbOrder.Replace("_", " ") + ")",
        PropStringType.DumbRGBW => "Dumb RGBW (" + RgbOrder.Replace("_", " ") + ")",
        PropStringType.Traditional => TraditionalType.ToString().Replace("_", " ") + ": " + TraditionalColors,
        _ => StringType.ToString()
    };

    public string StringTypeShortDescription => StringType switch
    {
        PropStringType.RGB => "RGB Pixels",
        PropStringType.RGBW => "RGBW Pixels",
        PropStringType.DumbRGB => "Dumb RGB",
        PropStringType.DumbRGBW => "Dumb RGBW",
        _ => StringType.ToString()
    };

    public string StringLabel => IsBundle ? "Bundle" : "String";


    /// <summary>
    /// Only to be called by the Deserializer
    /// </summary>
    public PropStringType StringType
    {
        get => stringTypeValue;
        set
        {
            stringTypeValue = value; 
            UpdateRgbOffsets();
        }
    }

    [XmlIgnore]
    public ReadOnlyCollection<int> SubPropChannelMap { get; private set; }

    [XmlIgnore]
    public int TotalBulbs { get; private set; }

    /// <summary>
    /// For example, 50 RGBW nodes need 200 channels.
    /// </summary>
    public override int TotalChannels => ChannelsPerNode * NodeCount;

    public string TraditionalColors { get; set; }

    public PropTraditionalType TraditionalType { get; set; }

    public bool ProcessChannelPerColor => TraditionalType == PropTraditionalType.Channel_per_color ||
        (TraditionalType == PropTraditionalType.Multicolor_string_1_ch && TraditionalColorList.Count == 1);

    /// <summary>
    /// Determines how many wires/drops/lights each node of the prop uses
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public int ChannelsPerNode => StringType switch
    {
        PropStringType.Traditional => TraditionalType == PropTraditionalType.Channel_per_color ? TraditionalColorList.Count : 1,
        PropStringType.RGBW or PropStringType.DumbRGBW => 4,
        _ => 3,
    };

    public override string TypeNameSize => "Prop: " + NameAndSize;

    public override string DebugInfo => TypeNameSize + " / " + ShapeName + " / " + StringDescription + " / " + DeviceType.ToString();


    //---------------------------------------------------------------------------------------------
    // methods
    //---------------------------------------------------------------------------------------------

    #region static methods

    public static PropClass CreatePropBulb(string name, LORDeviceType deviceType, int network = -1, int unit = -1, int circuit = -1,
        int circuitCount = 1, string colorName = null)
    {
        return CreateProp(name, "Bulbs", deviceType, network, unit, circuit, circuitCount, colorName);
    }

    public static PropClass CreatePropHidden(string name, LORDeviceType deviceType, int network = -1, int unit = -1, int circuit = -1,
        int circuitCount = 1, string colorName = null)
    {
        return CreateProp(name, "Hidden", deviceType, network, unit, circuit, circuitCount, colorName);
    }

    public static PropClass CreatePropLinesConnected(string name, LORDeviceType deviceType, int network = -1, int unit = -1, int circuit = -1,
        int circuitCount = 1, string colorName = null, int carryOver = 0)
    {
        return CreateProp(name, "Lines-Connected", deviceType, network, unit, circuit, circuitCount, colorName, carryOver);
    }

    public static string DMXChannelString(
        int universe,
        int firstChannel,
        int count = 1,
        string colorName = null,
        int carryOver = 0)
    {
        // Example: first channel 10 with count 3 gives the range 10..12.
        var lastChannel = (firstChannel + count) - 1;
        // The "#" format writes nothing for a carry-over of zero, leaving that field empty.
        return $"Regular,{universe},{firstChannel},{lastChannel},{carryOver:#},{colorName ?? string.Empty}";
    }

    public static string LORChannelString(int network, int unitNumber, int firstCircuit, int count = 1, string colorName = null, int carryOver = 0)
    {
        var lastCircuit = (firstCircuit + count) - 1;
        var networkName = NetworkPreferences.Instance.GetLorNetName(network);
        // The unit is written as two hex digits, so unit 10 appears as "0A".
        return $"{networkName},{unitNumber:X2},{firstCircuit},{lastCircuit},{carryOver:#},{colorName ?? string.Empty}";
    }


    // create a prop with shape and actual unit/circuit from string type
    private static PropClass CreateProp(
        string name,
        string shapeName,
        LORDeviceType deviceType,
        int network,
        int unit,
        int circuit,
        int circuitCount,
        string colorName = null,
        int carryOver = 0)
    {
        var prop = CreateProp(name, shapeName, deviceType);
        // A negative network or circuit means no output, so the prop is created with an empty
        // grid.
        if (network >= 0 && circuit >= 0)
        {
            prop.AddChannelGridRow(network, unit, circuit, circuitCount, colorName, carryOver);
        }

        return prop;
    }

    private static PropClass CreateProp(string name, string shapeName, LORDeviceType deviceType)
    {
        PropClass prop = new(null)
        {
            Name = name,
            ShapeName = shapeName,
            BulbShape = PropBulbShapes.Circle_LOR,
            IndividualChannels = true,
            SeparateIds = false,
            MaxChannels = 512,
            StartLocation = "n/a",
            DeviceType = deviceType
        };

        // Parm 1 is set to 1 on the newly created shape.
        prop.SetParm(1, 1);

        return prop;
    }

    private static string GetShapeParmName(int parmIdx)
    {
        // Names are cached in a shared static list and grown on demand; index 0 is "Parm1".
        while (parmIdx >= ShapeParmNames.Count)
        {
            var name = $"Parm{ShapeParmNames.Count + 1}";
            ShapeParmNames.Add(name);
        }

        return ShapeParmNames[parmIdx];
    }

    private static string GetRGBWColorName(char colorChar)
    {
        return colorChar switch
        {
            'R' => "Red",
            'G' => "Green",
            'B' => "Blue",
            'W' => "White",
            _ => string.Empty,
        };
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void UpdateRgbOffsets()
    {
        // The short order drops the " order" suffix, so "GRB order" gives G=0, R=1, B=2 as channel
        // offsets within a node.
        var shortOrder = RgbShortOrder;
        switch (StringType)
        {
            case PropStringType.RGB:
            case PropStringType.DumbRGB:
                OffsetR = shortOrder.IndexOf('R');
                OffsetG = shortOrder.IndexOf('G');
                OffsetB = shortOrder.IndexOf('B');
                // RGB types have no white channel, so its offset is reset to 0.
                OffsetW = 0;
                break;
            
            case PropStringType.RGBW:
            case PropStringType.DumbRGBW:
                OffsetR = shortOrder.IndexOf('R');
                OffsetG = shortOrder.IndexOf('G');
                OffsetB = shortOrder.IndexOf('B');
                OffsetW = shortOrder.IndexOf('W');
                break;

            default:
                // Traditional strings keep their previous white offset; only R, G and B are reset.
                OffsetG = OffsetB = OffsetR = 0;
                break;
        }
    }

    #endregion

    public void AddBulb(float x, float y)
    {
        if (ShapeObject is ShapeBulbs shape)
        {
            shape.AddLinePoint(x, y);
            shape.SetParmIntValue(0, shape.FreeformPoints.Count);
        }
    }

    /// <summary>
    /// Appends a row to the channel grid string for the current device type
    /// </summary>
    public void AddChannelGridRow(int network, int unit, int circuit, int circuitCount, string colorName = null, int carryOver = 0)
    {
        var row = DeviceType switch
        {
            LORDeviceType.NormalLOR => LORChannelString(network, unit, circuit, circuitCount, colorName, carryOver),
            LORDeviceType.DMX => DMXChannelString(network, circuit, circuitCount, colorName, carryOver),
            _ => null
        };

        if (!string.IsNullOrEmpty(row))
        {
            // Rows are joined with ';'. Device types other than LOR and DMX add nothing.
            channelGrid = string.IsNullOrEmpty(channelGrid) ? row : channelGrid + ";" + row;
        }
    }

    public void AddChannelGridRow(ChannelSettings settings, string colorName = null, int carryOver = 0)
    {
        AddChannelGridRow(settings.NetworkNumber, settings.UnitNumber, settings.Circuit, 1, colorName, carryOver);
    }

    public int AddFreeformPoint(float x, float y)
    {
        if (ShapeObject is ShapeFreeform shape)
        {
            shape.AddLinePoint(x, y);
            return shape.FreeformPoints.Count;
        }

        return 0;
    }

    /// <summary>
    /// The lookup indexes a table by the raw byte, so it needs an entry for each value 0..255.
    /// </summary>
    public byte ApplyDimmingCurve(byte intensity) => dimmingCurve.Curve255[intensity];

    public byte ApplyDimmingCurve(ChannelEffectEnum effect, byte intensity)
    {
        if (effect != ChannelEffectEnum.DMXIntensity)
        {
            // Non-DMX effects use a 0..100 scale, so the intensity is capped at 100 before the
            // table lookup.
            return dimmingCurve.Curve100[Math.Min((byte)100, intensity)];
        }

        return dimmingCurve.Curve255[intensity];
    }

    /// <summary>
    /// Creates an HTML string that shows the node numbers and circuits for each prop
    /// </summary>
    [Obfuscation(Exclude = false)]
    public override string ChannelLayoutHtml(bool showEmptyCells)
    {
        var cellText = showEmptyCells ? "<td>&nbsp;</td>" : "<td></td>";
        StringBuilder sb = new();
        sb.AppendLine(@"<html><head><style type='text/css'>body, td, p { font: 8pt arial; }</style></head>");
        sb.AppendLine(@"<body><table border='0'>");
        sb.AppendLine("<tr><td>Name:</td><td>" + base.Name + "</td></tr>");
        sb.AppendLine("<tr><td>Shape:</td><td>" + ShapeName + "</td></tr>");
        sb.AppendLine("<tr><td>String Type:</td><td>" + StringDescription + "</td></tr>");
        sb.AppendLine("<tr><td>Start Location:</td><td>" + StartLocation + "</td></tr>");
        sb.AppendLine("<tr><td>Device Type:</td><td>" + DeviceType + "</td></tr>");
        sb.AppendFormat("<tr><td>Total nodes:</td><td>{0} ({1})</td></tr>", NodeCount, NodeDescription);
        sb.AppendFormat("<tr><td>Dimensions:</td><td>{0} (w) x {1} (h)</td></tr>", BufferWi, BufferHt);
        sb.AppendLine(@"</table>");

        sb.AppendLine(@"<p>Row 1: node numbers starting with 1 followed by string number<br />Row 2: ");
        switch (DeviceType)
        {
            case LORDeviceType.NormalLOR: sb.AppendLine("unit id followed by circuit number"); break;
            case LORDeviceType.DMX: sb.AppendLine("universe number followed by channel number"); break;
            default: sb.AppendLine("device type"); break;
        }

        sb.AppendLine(@"</p><table border='1'>");
        if (BufferWi > 0 && BufferHt > 0)
        {
            // Each node is drawn in every buffer cell it covers; when two nodes share a cell, the
            // later one in NodeList is shown.
            PropNodeClass[,] nodeBuffer = new PropNodeClass[BufferWi,BufferHt];
            foreach (var node in NodeList)
            {
                foreach (var p in node.BufferPoints)
                {
                    nodeBuffer[p.X, p.Y] = node;
                }
            }

            // display the column header
            sb.AppendLine("<thead><tr><th></th>");
            for (var x = 0; x < BufferWi; x++)
            {
                sb.AppendLine($"<th>C{x+1}</th>");
            }
            sb.AppendLine("</tr></thead><tbody>");

            // iterate the rows in reverse order (since row top is -1, row bottom is 0)
            for (var y = BufferHt - 1; y >= 0; y--)
            {
                sb.AppendLine($"<tr><th>R{y+1}</th>");
                for (var x = 0; x < BufferWi; x++)
                {
                    var node = nodeBuffer[x, y];
                    if (node is null)
                    {
                        sb.AppendLine(cellText);
                    }
                    else
                    {
                        var stringNum = node.StringNum + 1;
                        // String numbers shown are one-based, so string 1 is odd and gets blue.
                        var bgColor = stringNum % 2 == 1 ? "#ADD8E6" : "#90EE90"; // odd strings light blue, even green
                        var chanInfo = string.Empty;
                        if (node.ChannelCount > 0)
                        {
                            chanInfo = DeviceType switch
                            {
                                LORDeviceType.NormalLOR => $"<br />u{node.Channels[0].UnitNumber:X2}c{node.Channels[0].Circuit}",
                                LORDeviceType.DMX => $"<br />u{node.Channels[0].NetworkNumber}c{node.Channels[0].Circuit}",
                                LORDeviceType.None => "<br />undet",
                                _ => "<br />" + DeviceType
                            };
                        }
                        sb.AppendFormat("<td bgcolor='" + bgColor + "'>n{0}s{1}{2}</td>", node.PixelNumber, stringNum, chanInfo);
                    }
                }
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</tbody>");
        }
        else
        {
            sb.AppendLine(@"<tr><td>Error - invalid width or height</td></tr>");
        }
        sb.AppendLine(@"</table></body></html>");

        return sb.ToString();
    }

    /// <summary>
    /// A null other compares against a null name, and under string.Compare a null sorts before any
    /// string.
    /// </summary>
    public int CompareTo(PropClass other) => string.Compare(Name, other?.Name, StringComparison.CurrentCulture);

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void FindChannel(LORDeviceType devtype, int netnum, byte unitnum, int circuit, out PropNodeClass propNode, out int channelIdx)
    {
        propNode = null;
        channelIdx = -1;
        foreach (PropNodeClass node in NodeList)
        {
            channelIdx = node.FindChannel(devtype, netnum, unitnum, circuit);
            if (channelIdx >= 0)
            {
                propNode = node;
                break;
            }
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public List<string> GetAllChannels(TextUtils.Channel2StringHandler channelStringFunc)
    {
        List<string> result = new();
        foreach (var node in NodeList)
        {
            foreach (var chan in node.Channels)
            {
                result.Add(chan.ChannelString(channelStringFunc));
            }
        }

        return result;
    }

    // list of all network numbers 
    public IEnumerable<int> GetAllNetworkNumbers()
    {
        List<int> networkNumbers = new();
        foreach (var node in NodeList)
        {
            foreach (var chan in node.Channels)
            {
                networkNumbers.Add(chan.NetworkNumber);
            }
        }
        return networkNumbers.Distinct();
    }

    public int GetParm(int parmIndex) => ShapeObject?.GetParmValue(parmIndex) ?? 0;


    /// <summary>
    /// Return the color for traditional lights, 'white' for RGB pixels and dumb lights
    /// </summary>
    /// <param name="colorIdx"></param>
    /// <returns></returns>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public SKColor GetTraditionalColor(int colorIdx)
    {
        if (StringType == PropStringType.Traditional && colorIdx >= 0 && colorIdx < TraditionalColorList.Count)
        {
            return TraditionalColorList[colorIdx].StringColor;
        }
        else
        {
            return SKColors.White;
        }
    }

    /// <summary>
    /// Check the given subprop to see if all of its channels are present in the master prop
    /// </summary>
    /// <param name="subprop"></param>
    /// <returns></returns>
    public bool HasAllChannels(PropClass subprop)
    {
        // A sub with another device type is never covered; a sub with no rows always is.
        if (DeviceType != subprop.DeviceType)
        {
            return false;
        }

        if (0 == subprop.ChannelInfo.ChannelList.Count)
        {
            return true;
        }

        if (0 == ChannelInfo.ChannelList.Count)
        {
            return false;
        }

        var allIncluded = true;

        foreach (var sub in subprop.ChannelInfo.ChannelList)
        {
            if (!HasChannels(sub))
            {
                allIncluded = false;
                break;
            }
        }

        return allIncluded;
    }

    /// <summary>
    /// Checks to see if this prop (the master) has the corresponding entries (grid rows) that the subitem has. Means that
    /// the master prop could play any sequence targeted for the subprop. AllochanLoc is not used in this comparison.
    /// </summary>
    /// <param name="subitem"></param>
    /// <returns></returns>
    public bool HasChannels(ChannelGridItem subitem)
    {
        var separateIds = SeparateIds && IsRgbPixels;
        var anyMatchingRow = false;

        switch (DeviceType)
        {
            case LORDeviceType.NormalLOR:

                // convert sub channels to for WL2.0 channels to support matching 512x2
                ChannelGridItem subChannelsWl20 = new(subitem.LorNetwork, 1, 1);
                // The copy is taken so the sub row's own sort value stays unchanged.
                subChannelsWl20.Update(subitem, 1, MaxChannels, false, separateIds);   // lor sort value will change
                
                var subSortValue = subitem.SortValueLOR;
                var subSortWl20 = subChannelsWl20.SortValueLOR;

                foreach (var row in ChannelInfo.ChannelList)
                {
                    // convert sub/row channels to for WL2.0 channels to support matching 512x2
                    ChannelGridItem rowChannelsWl20 = new(row.LorNetwork, 1, 1);
                    rowChannelsWl20.Update(row, 1, MaxChannels, false, separateIds);   // lor sort value will change
                
                    // verify the sub is fully associated with the master
                    if (row.SortValueLOR <= subSortValue && subSortWl20 <= rowChannelsWl20.SortValueLOR)
                    {
                        anyMatchingRow = true;
                        break;
                    }
                }

                break;

            case LORDeviceType.DMX:

                // convert sub channels to for WL2.0 channels to support matching 512x2
                ChannelGridItem subChannelsDmx = new(subitem.LorNetwork, 1, 1);
                subChannelsDmx.Update(subitem, 1, MaxChannels, false, separateIds);   // lor sort value will change
                
                subSortValue = subitem.SortValueDMX;
                var subSortDmx = subChannelsDmx.SortValueDMX;

                foreach (var row in ChannelInfo.ChannelList)
                {
                    // convert sub/row channels to for WL2.0 channels to support matching 512x2
                    ChannelGridItem rowChannelsDmx = new(row.LorNetwork, 1, 1);
                    rowChannelsDmx.Update(row, 1, MaxChannels, false, separateIds);   // lor sort value will change
                
                    // verify the sub is fully associated with the master
                    if (row.SortValueDMX <= subSortValue && subSortDmx <= rowChannelsDmx.SortValueDMX)
                    {
                        anyMatchingRow = true;
                        break;
                    }
                }

                break;
        }

        return anyMatchingRow;
    }

    public bool HasSameShape(PropClass otherProp) => otherProp != null &&
            ShapeObject != null &&
            ShapeName == otherProp.ShapeName &&
            BufferWi == otherProp.BufferWi &&
            BufferHt == otherProp.BufferHt &&
            ShapeObject.ParmsMatch(otherProp.ShapeObject) &&
            StartLocation == otherProp.StartLocation &&
            StringType == otherProp.StringType;

    // custom implemenation for LMS props
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void Init()
    {
        try
        {
            // Traditional colors are parsed before the grid because the channel count per node
            // depends on them.
            LastInitTime = DateTime.UtcNow;
            PopulateTraditionalColorList();
            ProcessChannelGrid();
            OnElementUpdate(EventArgs.Empty);
        }
        catch (Exception e)
        {
            var msg = "Error initializing prop " + Name;
            logger.LogError(msg + ":\n" + e);
            throw new Exception(msg, e);
        }
    }

    public void Update()
    {
        try
        {
            LastInitTime = DateTime.UtcNow;
            PopulateTraditionalColorList();
            ProcessChannelGrid();
            // Unlike Init, Update rebuilds the shape nodes after the grid is parsed, so node
            // channels follow the new grid.
            UpdateShape();
            OnElementUpdate(EventArgs.Empty);
        }
        catch (Exception e)
        {
            var msg = "Error updating prop " + Name;
            logger.LogError(msg + ":\n" + e);
            throw new Exception(msg, e);
        }
    }

    // will set HasMoved flag
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void MoveBy(float dx, float dy)
    {
        if (ShapeObject != null)
        {
            ShapeObject.MoveBy(dx, dy);
            HasMoved = true;
        }
    }

    /// <summary>
    /// Gets the next channel for this prop based on the current prop channels in use - we will use this for the XmlPropFile
    /// Output listing
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public ChannelStruct NextAvailableChannel()
    {
        ChannelStruct chan = new(DeviceType);

        if (ChannelInfo.ChannelList.Count == 0)
        {
            return chan;
        }

        var separateIds = SeparateIds && IsRgbPixels;

        switch (DeviceType)
        {
            case LORDeviceType.NormalLOR:
                {
                    // The last row is found by its sort value, and the next free channel comes
                    // from the copy advanced by one channel past it.
                    var maxChannel = ChannelInfo.ChannelList.MaxBy(s => s.SortValueLOR);
                    ChannelGridItem lastChan = new(maxChannel.LorNetwork, 1, 1);
                    lastChan.Update(maxChannel, 1, MaxChannels, false, separateIds);

                    chan.NetworkNumber = lastChan.LorNetwork;
                    // Both casts truncate, so unit and circuit values must fit their byte and
                    // short fields.
                    chan.UnitNumber = (byte)lastChan.StartUnitUniv;
                    chan.Circuit = (short)lastChan.StartCircuit;
                    break;
                }

            case LORDeviceType.DMX:
                {
                    var maxChannel = ChannelInfo.ChannelList.MaxBy(s => s.SortValueDMX);
                    ChannelGridItem lastChan = new(maxChannel.LorNetwork, 1, 1);
                    lastChan.Update(maxChannel, 1, MaxChannels, false, separateIds);

                    // For DMX the universe lives in the unit field, so it is moved into the
                    // network number here.
                    chan.NetworkNumber = lastChan.StartUnitUniv;    // for DMX - univer stored in the unit field
                    chan.UnitNumber = 1;                            // unit is not used for DMX, so use a placeholder
                    chan.Circuit = (short)lastChan.StartCircuit;
                    break;
                }
        }

        return chan;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void PopulateTraditionalColorList()
    {
        TraditionalColorList.Clear();

        if (!string.IsNullOrEmpty(TraditionalColors))
        {
            // Colors are split on commas without trimming, so a space after a comma becomes part
            // of the next name.
            var colorStrings = TraditionalColors.Split(',');

            foreach (var s in colorStrings)
            {
                var c = s switch
                {
                    "Green" => SKColors.Lime,
                    "WarmWhite" => WarmWhite,
                    "Pink" => Pink,
                    "Teal" => Teal,
                    "Custom" => CustomBulbColor,
                    _ => ColorUtils.FromName(s),
                };

                TraditionalColorList.Add(new StringColorEntry(s, c));
            }
        }
    }

    /// <summary>
    /// processes the channel grid string and updates the prop
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void ProcessChannelGrid()
    {
        // Nothing to do when no grid text is pending, for example after it was already parsed.
        if (channelGrid == null)
        {
            return;
        }

        if (ShapeObject == null)
        {
            throw new InvalidOperationException("Prop has no shape: " + base.Name);
        }

        ShapeObject.UpdateNodesPerString();
        // The node counts per string must be current before the grid text is parsed, since the
        // parse is sized by them.
        ChannelInfo.ProcessChannelGrid(channelGrid, IsTraditional, ChannelsPerNode, ShapeObject.NodesPerString.Count);
        UpdateChannelGrid2(true);
        // Clearing the text makes the ChannelGrid getter serialize from ChannelInfo afterwards,
        // and stops a second call from parsing the old text again.
        channelGrid = null;   // avoid parsing the work content
    }

    /// <summary>
    /// Used from the StringImport/LOREditor to define faces inside prop files
    /// </summary>
    /// <param name="root">The XmlElement to search for faceInfo tags</param>
    internal void ProcessSubmodels(XElement root, int motionRowLimit)
    {
        string[] faceProperties = { "Eyes-Closed", "Eyes-Open", "FaceOutline", "Mouth-AI", "Mouth-E", "Mouth-FV", "Mouth-L", "Mouth-MBP", "Mouth-O", "Mouth-U", "Mouth-WQ", "Mouth-etc", "Mouth-rest" };
        // Submodels are imported only for pixel props with a non-empty buffer.
        if (!(IsRgbPixels && BufferHt > 0 && BufferWi > 0))   // probably don't support flood lights
        {
            return;
        }

        // Cache the position points for meshes in the prop. We convert back from LOR coordinate space
        // to preview coord space.
        Dictionary<int, SKPoint> pointDictionary = new();
        foreach (var node in NodeList)
        {
            // Node positions become 0..1 fractions of the buffer with y flipped, so buffer row 0
            // maps to the bottom; for example BufferY 0 with a height of 10 gives y 0.9.
            var x = (float)node.BufferX / BufferWi;
            var y = (float)(BufferHt - 1 - node.BufferY) / BufferHt;
            // Nodes are numbered from 1 in NodeList order, as the model file numbers them across
            // all strings; pixel numbers restart on each string.
            pointDictionary.Add(pointDictionary.Count + 1, new SKPoint(x, y));
        }

        foreach (var submodel in root.Elements("subModel"))
        {
            var nameAttribute = submodel.Attribute("name");
            var typeAttribute = submodel.Attribute("type");
            if (typeAttribute != null && typeAttribute.Value.Equals("ranges"))
            {
                List<string> ranges = new();
                // Parse all lineN arguments
                for (var i = 0; i < motionRowLimit; i++)
                {
                    var attributeText = "line" + i;
                    var currentAttribute = submodel.Attribute(attributeText);
                    if (currentAttribute == null)
                    {
                        break; // No more lines to parse
                    }

                    ranges.Add(currentAttribute.Value);
                }

                // Each line attribute represents a unique mesh.
                for (var i = 0; i < ranges.Count; i++)
                {
                    var mr = ParseNodeRange(pointDictionary, ranges[i]);
                    if (mr != null)
                    {
                        if (string.IsNullOrWhiteSpace(nameAttribute?.Value))
                        {
                            mr.Name = $"Effect {MotionRowDefaults.Count + 1}";
                        }
                        else
                        {
                            // One range keeps the plain submodel name; several ranges are numbered
                            // from 1.
                            var suffixString = ranges.Count == 1 ? string.Empty : $" {i + 1}";
                            mr.Name = nameAttribute.Value + suffixString;
                        }
                        MotionRowDefaults.Add(mr);
                    }
                }
            }
        }

        var faceInfoElement = root.Element("faceInfo");
        if (faceInfoElement != null)
        {
            var faceType = faceInfoElement.Attribute("Type");
            if (faceType != null && faceType.Value.Equals("NodeRange", StringComparison.Ordinal))
            {
                // Existing submodels are replaced by the face we're applying.
                foreach (var prop in faceProperties)
                {
                    var attribute = faceInfoElement.Attribute(prop);
                    if (attribute != null)
                    {
                        var mr = ParseNodeRange(pointDictionary, attribute.Value);
                        if (mr != null)
                        {
                            mr.Name = prop;
                            MotionRowDefaults.Add(mr);
                        }
                    }
                }
            }
        }

        var stateInfoElement = root.Element("stateInfo");
        if (stateInfoElement != null)
        {
            foreach (var a in stateInfoElement.Attributes())
            {
                var localName = a.Name.LocalName;
                // Only attributes named s followed by digits are state ranges; sN-Name attributes
                // supply their display names.
                if (localName.StartsWith('s') && localName.Length >= 2 && !localName.Contains('-'))
                {
                    var indexString = localName[1..];
                    if (TextUtils.IsDigitsOnly(indexString))
                    {
                        var name = XmlUtils.GetAttribute(stateInfoElement, localName + "-Name", (string)null) ?? "State " + indexString;
                        var mr = ParseNodeRange(pointDictionary, a.Value);
                        if (mr != null)
                        {
                            mr.Name = name;
                            MotionRowDefaults.Add(mr);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses a LOR node range and translates it to a list of node positions. We then determine the bounding box for the node range.
    /// </summary>
    /// <param name="pointDictionary">A dictionary mapping a node number - converted to X/Y position on the prop.</param>
    /// <param name="rangeString">A node range</param>
    /// <returns>A list of points denoting node positions</returns>
    private static MotionRowDefault ParseNodeRange(IReadOnlyDictionary<int, SKPoint> pointDictionary, string rangeString)
    {
        List<SKPoint> subregionNodes = new();
        var nodeRange = TextUtils.ParseIntRangeString(rangeString);
        // Node numbers with no entry in the dictionary are skipped.
        foreach (var pn in nodeRange)
        {
            if (pointDictionary.TryGetValue(pn, out var point))
            {
                subregionNodes.Add(point);
            }
        }

        // Ranges that hit no known node return null and create no motion row.
        if (subregionNodes.Count > 0)
        {
            var result = new MotionRowDefault(null);
            result.Subregion.SetCustom(subregionNodes);
            return result;
        }

        return null;
    }

    /// <summary>
    ///     Read the items before the List<> elements (like line="" and shape="" and isrgb=""
    /// </summary>
    /// <param name="reader"></param>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void ReadXmlAttributes(XmlReader reader, PropertyInfo[] properties)
    {
        // Values that fail to convert are collected so legacy enum values can be upgraded below,
        // rather than aborting the load.
        Dictionary<string, string> invalid = new();

        // these must be read/set in order of the properties list
        foreach (var propInfo in XmlProperties)
        {
            string sAttrValue = reader.GetAttribute(propInfo.Name);
            if (!string.IsNullOrEmpty(sAttrValue))
            {
                try
                {
                    SetPropertyValue(propInfo, sAttrValue);
                }
                catch (Exception)
                {
                    invalid.Add(propInfo.Name, sAttrValue);
                }
            }
        }

        // Upgrade bulb properties if necessary.
        if (invalid.Count > 0)
        {
            if (invalid.TryGetValue("TraditionalType", out var oldTraditionalType))
            {
                // The old strobe traditional type becomes a one-channel multicolor string shown
                // with the strobe bulb shape.
                if (oldTraditionalType == "Strobe_string_1_ch")
                {
                    BulbShape = PropBulbShapes.Strobe_LOR;
                }
                TraditionalType = PropTraditionalType.Multicolor_string_1_ch;
            }

            if (invalid.TryGetValue("BulbShape", out var oldShape))
            {
                // An old strobe-or-flood bulb becomes a flood light, unless the traditional-type
                // upgrade above already chose the strobe shape.
                if (oldShape == "Strobe_or_Flood" && BulbShape != PropBulbShapes.Strobe_LOR)
                {
                    BulbShape = PropBulbShapes.FloodLight_LOR;
                }
            }

            // An unknown string type cannot be mapped, so loading this prop fails.
            if (invalid.TryGetValue("StringType", out var oldStringType))
            {
                throw new Exception("String type '" + oldStringType + "' is not supported. Prop: " + Name);
            }
        }

        // The sequence method is kept as raw text for later conversion; null when the attribute is
        // absent.
        LegacySequenceMethod = reader.GetAttribute("SequenceMethod");
        ReadXmlCollections(reader);
    }

    /// <summary>
    /// Shape parms are held until the shape exists and its XML is read, then applied last, because
    /// setting a parm earlier could rebuild nodes from an empty channel count.
    /// </summary>
    public override string ReadXmlCollections(XmlReader reader)
    {
        // Save our shape parms off here - can't set the shape object itself since the channel count needs to have been loaded from the xml
        // by any custom implementations and setting a specific parm could
        // reinitialize shape information based on an empty channel count.
        List<int> parms = new();
        var hasAttributes = reader.HasAttributes;
        var idx = 0;

        // Parm1, Parm2, ... are read in sequence until the first missing, blank or non-integer
        // value; later parms are ignored even if present.
        while (hasAttributes)
        {
            var name = GetShapeParmName(idx);
            var value = reader.GetAttribute(name);
            hasAttributes = !string.IsNullOrWhiteSpace(value);
            if (hasAttributes)
            {
                hasAttributes = int.TryParse(value, out var intVal);
                if (hasAttributes)
                {
                    parms.Add(intVal);
                }
            }
            ++idx;
        }

        var shapeName = reader.GetAttribute("ShapeName");
        var oldShapeType = reader.GetAttribute("ShapeType");
        var oldShape = reader.GetAttribute("Shape");

        // ShapeName wins; the older ShapeType attribute is honored only when it is "Custom", and
        // then the older Shape attribute.
        if (!string.IsNullOrEmpty(shapeName))
        {
            ShapeName = shapeName;
        }
        else if (!string.IsNullOrEmpty(oldShapeType) && oldShapeType == "Custom")
        {
            ShapeName = oldShapeType;
        }
        else if (!string.IsNullOrEmpty(oldShape))
        {
            ShapeName = oldShape;
        }

        // With no shape named on the element, child elements are scanned for a shape tag, motion
        // rows and channel aliases.
        if (ShapeObject == null)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    var elementName = reader.Name;
                    switch (elementName)
                    {
                        case ShapeXmlTag:
                            ShapeName = reader.GetAttribute("ShapeName");
                            if (ShapeObject != null)
                            {
                                using (var subtree = reader.ReadSubtree())
                                {
                                    subtree.MoveToContent();
                                    ShapeObject.ReadXml(subtree);
                                }
                            }

                            break;

                        case MotionRowDefaultsXmlTag:
                            // process element
                            using (var subtree2 = reader.ReadSubtree())
                            {
                                ReadMotionRowDefaults(subtree2);
                            }
                            break;

                        case ChannelAliasXmlTag:
                            var row = reader.GetAttribute("row");
                            var col = reader.GetAttribute("col");
                            var name = reader.GetAttribute("name");
                            if (!string.IsNullOrEmpty(row) && !string.IsNullOrEmpty(col) && !string.IsNullOrEmpty(name) &&
                                int.TryParse(row, out var rowInt) && int.TryParse(col, out var colInt))
                            {
                                SetChannelAlias(colInt, rowInt, name);
                            }
                            break;
                    }
                }
            }
        }
        else
        {
            // Assume the reader is over the <shape> element and we're calling into the ShapeBase to allow
            // it to make any sort of parsing decisions it wants to.
            ShapeObject.ReadXml(reader);
        }

        // A prop must end up with a shape; loading fails otherwise.
        if (ShapeObject == null)
        {
            throw string.IsNullOrEmpty(ShapeName)
                ? new NullReferenceException("No shape assigned to prop: " + Name)
                : new NullReferenceException("Prop '" + Name + "' contains an unknown shape name: " + ShapeName);
        }

        // Parm index i maps to attribute Parm(i+1), matching what WriteXmlCollections writes.
        for (var i = 0; i < parms.Count; ++i)
        {
            SetParm(i, parms[i]);
        }

        return null;
    }

    /// <summary>
    /// Used to auto generate prop output listing numbers for Prop files.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void RenumberChannels(ChannelStruct firstChannel, int maxChannel, bool separateId)
    {
        // IndividualChannels is turned off so the rebuilt channels use MaxChannels as their limit.
        MaxChannels = maxChannel;      // will be ignored if it's crazy huge
        SeparateIds = separateId;
        IndividualChannels = false;

        // adjust to advanced channel outputs for pixels
        if (IsRgbPixels && separateId && firstChannel.Circuit > 1)
        {
            firstChannel.IncrUnit();
        }

        DeviceType = firstChannel.DeviceType;
        ChannelInfo.ChannelList.Clear();

        // Do not call any of the Set___() methods here to change the network and stuff because the updates won't correctly handle valid circuit/channels
        // (channels are updated when these occur)
        // then the Update below through an exception. Rather than modifying the code for that special case, do
        // it this way for now.
        var network = DeviceType == LORDeviceType.NormalLOR ? firstChannel.NetworkNumber : 0;

        var unit = DeviceType == LORDeviceType.NormalLOR ? firstChannel.UnitNumber : firstChannel.NetworkNumber;

        ChannelInfo.ChannelList.Add(new ChannelGridItem(network, unit, firstChannel.Circuit));

        // Calling Update will cause the props channel list to be updated and the display.
        UpdateChannelGrid(true);
        Update();
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void ResetMovedScaledFlags() => HasMoved = HasScaled = false;

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public override void RotateBy(double centerX, double centerY, double deltaRadians)
    {
        ShapeObject.RotateBy(centerX, centerY, deltaRadians);
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void ScaleBy(double centerX, double centerY, double ratioX, double ratioY)
    {
        ShapeObject.ScaleBy(centerX, centerY, ratioX, ratioY);
        HasScaled = true;
    }

    /// <summary>
    /// Sets the new bulb size for the preview - the effect bulb is computed from the new value as well
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetBulbSize(int newSize)
    {
        PreviewBulbSize = newSize;
        // The effect bulb is a tenth of the preview size; for example a preview size of 20 gives
        // 2.0.
        EffectBulbSize = (PreviewBulbSize * 10.0f / 100.0f);
    }

    public void SetChannelAlias(int column, int row, string channelName)
    {
        channelAliasDictionary[new SKPointI(column, row)] = channelName;
    }

    // only used for shapeless 'undefined' protocol where each node is a separate dmx channel
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetDmxUniverse(short newUniverse)
    {
        if (newUniverse > 0)
        {
            DeviceType = LORDeviceType.DMX;

            // An empty list is filled from a seed row, so the universe given here is not applied
            // to it.
            if (0 == ChannelInfo.ChannelList.Count)
            {
                UpdateChannelGrid(true);
            }
            else if (IndividualChannels)
            {
                foreach (var sub in ChannelInfo.ChannelList)
                {
                    sub.StartUnitUniv = newUniverse;
                }
            }
            else if (ChannelInfo.ChannelList.Count > 0)
            {
                ChannelInfo.ChannelList[0].StartUnitUniv = newUniverse;
                UpdateChannelGrid(true);
            }
            Update();
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetLorNetwork(int newNetwork)
    {
        // Networks outside the configured LOR network count are ignored without an error.
        if (newNetwork >= 0 && newNetwork < NetworkPreferences.Instance.TotalLorNetworks)
        {
            DeviceType = LORDeviceType.NormalLOR;

            if (0 == ChannelInfo.ChannelList.Count)
            {
                UpdateChannelGrid(true);
            }
            else if (IndividualChannels)
            {
                foreach (var sub in ChannelInfo.ChannelList)
                {
                    sub.LorNetwork = newNetwork;
                }
            }
            else
            {
                ChannelInfo.ChannelList[0].LorNetwork = newNetwork;
                UpdateChannelGrid(true);
            }
            Update();
        }
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void SetLorUnitId(int newUnitId)
    {
        // Unit ids outside 1..240 are ignored.
        if (newUnitId >= 1 && newUnitId <= 240)
        {
            DeviceType = LORDeviceType.NormalLOR;

            if (IndividualChannels)
            {
                foreach (var sub in ChannelInfo.ChannelList)
                {
                    sub.StartUnitUniv = newUnitId;
                }
                UpdateChannelGrid2(true);  // determined to still be safe for UpdateChannelGrid2() userspace event usage
            }
            else if (ChannelInfo.ChannelList.Count > 0)
            {
                ChannelInfo.ChannelList[0].StartUnitUniv = newUnitId;
                UpdateChannelGrid(true);
            }
            Update();
        }
    }

    public int SetNetworksForDeviceTypeNone(int baseNetworkNumber)
    {
        if (DeviceType == LORDeviceType.None)
        {
            // Each node gets its own network, counting up from the base, with circuits 1..n inside
            // it; the number to use next is returned so callers can chain props.
            foreach (var node in NodeList)
            {
                // this is a mock prop, and our preview code isn't very robust- so
                // give each pixel it's own network/unit number.
                // We always set the circuit in ascending order though, bug the unit and network numbers 
                for (short i = 0; i < node.Channels.Length; i++)
                {
                    node.Channels[i].NetworkNumber = baseNetworkNumber;
                    node.Channels[i].Circuit = (short)(i + 1);
                }
                baseNetworkNumber++;
            }
        }
        return baseNetworkNumber;
    }

    public void SetParm(int parmIndex, int newValue)
    {
        ShapeObject?.SetParmIntValue(parmIndex, newValue);
    }

    public int GetLorChannelCount(int network, int unitId)
    {
        var count = 0;

        foreach (var node in NodeList)
        {
            count += node.GetLorChannelCount(network, unitId);
        }

        return count;
    }

    public bool TryGetChannelAlias(int column, int row, [NotNullWhen(true)] out string channelName)
    {
        return channelAliasDictionary.TryGetValue(new SKPointI(column, row), out channelName);
    }

    /// <summary>
    /// Given a node, get the name of the channel for this node (and channel index)
    /// </summary>
    /// <param name="node">The node to get the channel information from (if this is a 'pixel', it will generate names into rows/columns like 'R' + row + col</param>
    /// <param name="channelIndex">This is the index for this node for a trad bulb prob - it can only be 0-1 or 0-2 since
    /// traditional lights represent one node.</param>
    /// <param name="createNameForSingleNode">If the prop contains a single node (so there is no difference between the prop and the node) should the name of the prop be returned - false
    /// means return an empty string (so should only be used when there will be something else appended to the channel that will include the node/prop name).</param>
    /// <returns></returns>
    public string GetChannelName(PropNodeClass node, int channelIndex, bool createNameForSingleNode)
    {
        if (node == null)
        {
            return string.Empty;
        }

        // When createNameForSingleNode is false, a prop with a single node gets no position part,
        // only a possible color name.
        var noChannelDescForSingleNode = createNameForSingleNode ? 0 : 1;
        List<string> nameParts = new();

        // A stored alias for the node's buffer cell replaces the generated position name.
        if (NodeCount > noChannelDescForSingleNode)
        {
            if (this.TryGetChannelAlias(node.BufferX, node.BufferY, out var channelAlias))
            {
                nameParts.Add(channelAlias);
            }
            else
            {
                // Single-row or single-column traditional props are labelled by string number
                // instead of by row and column.
                if (StringType == PropStringType.Traditional && (BufferHt == 1 || BufferWi == 1))
                {
                    // bad idea.... a tradition light showing rXcY is too hard to understand
                    // show single dimension pixel number instead
                    int dim =  Math.Max(BufferHt, BufferWi);
                    if (dim > noChannelDescForSingleNode)
                    {
                        // The zero-pad width is the digit count of the largest index; for example
                        // 120 columns gives 3 digits, so column 7 prints as "c007".
                        var chars = (int)Math.Log10(dim) + 1;
                        var formatStr = new string('0', chars);
                        nameParts.Add(StringLabel + " " + (node.StringNum + 1).ToString(formatStr));
                    }
                }
                else
                {
                    if (BufferHt > 1)
                    {
                        var chars = (int)Math.Log10(BufferHt) + 1;
                        var formatStr = new string('0', chars);
                        nameParts.Add("r" + (node.BufferY + 1).ToString(formatStr));
                    }

                    if (BufferWi > 1)
                    {
                        var chars = (int)Math.Log10(BufferWi) + 1;
                        var formatStr = new string('0', chars);
                        nameParts.Add("c" + (node.BufferX + 1).ToString(formatStr));
                    }
                }
            }
        }

        // Color names are added only for bundles of more than one color, and only when the index
        // is within the list.
        if (StringType == PropStringType.Traditional && TraditionalType == PropTraditionalType.Channel_per_color 
            && channelIndex < TraditionalColorList.Count && TraditionalColorList.Count > 1)
        {
            nameParts.Add(TraditionalColorList[channelIndex].Name);
        }

        return nameParts.Count <= 0 ? string.Empty : string.Join(" ", nameParts.ToArray());
    }

    // use the string node counts to determine what should be in the prop channel grid from this prop
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void UpdateChannelGrid(bool forceRecalcExistingRows, ChannelGridItem defaultFirstRow = null)
    {
        if (ShapeObject == null)
        {
            throw new InvalidOperationException("Prop has no shape: " + Name);
        }

        ShapeObject.UpdateNodesPerString();
        var nodesPerString = ShapeObject.NodesPerString;
        var channelsPerNode = ChannelsPerNode;
        // A shape with no strings, a zero channel count or device type None yields an empty
        // channel grid.
        if (nodesPerString.Count == 0 || channelsPerNode == 0 || DeviceType == LORDeviceType.None)
        {
            ChannelInfo.ChannelList.Clear();
            return;
        }
        // An empty list gets a seed row, the given default or network 0 unit 1 circuit 1, and a
        // full recalc is forced because nothing is derived yet.
        if (0 == ChannelInfo.ChannelList.Count)
        {
            ChannelInfo.ChannelList.Add(defaultFirstRow ?? new ChannelGridItem(0, 1, 1));
            forceRecalcExistingRows = true;
        }

        // set the format of the channels based on the string type 
        if (forceRecalcExistingRows)
        {
            // Pixels use one grid row per string; every other type uses one row per channel.
            ChannelInfo.ChannelGridFormat = IsRgbPixels
                ? ChannelGridFormats.EntryPerString
                : ChannelGridFormats.EntryPerChannel;
        }

        // update the grid channel information
        UpdateChannelGrid2(forceRecalcExistingRows);
    }

    // this updates the channelgrid based on what we have for this prop - only some cases the channel grid is empty according to the FPP/Xlights code
    // but we can generate the information 
    private void UpdateChannelGrid2(bool forceRecalcExistingRows)
    {
        if (ShapeObject == null || DeviceType == LORDeviceType.None)
        {
            return;
        }

        var chanIdx = 0;
        var sepID = SeparateIds && IsRgbPixels;
        var nodesPerString = ShapeObject.NodesPerString;
        var channelsPerNode = ChannelsPerNode;
        var numberStrings = nodesPerString.Count;

        try
        {
            switch (ChannelInfo.ChannelGridFormat)
            {
                case ChannelGridFormats.EntryPerChannel:

                    List<string> colorNames = new();
                    var colorOrder = RgbShortOrder;   

                    switch (StringType)
                    {
                        case PropStringType.DumbRGB:
                            {
                                if (colorOrder.Length >= 3)
                                {
                                    for (var s = 0; s < 3; s++)
                                    {
                                        colorNames.Add(GetRGBWColorName(colorOrder[s]));
                                    }
                                }
                                break;
                            }

                        case PropStringType.DumbRGBW:
                            {
                                if (colorOrder.Length >= 4)
                                {
                                    for (var s = 0; s < 4; s++)
                                    {
                                        colorNames.Add(GetRGBWColorName(colorOrder[s]));
                                    }
                                }
                                break;
                            }

                        case PropStringType.Traditional:
                            {
                                if (!string.IsNullOrEmpty(TraditionalColors))
                                {
                                    var channelColors = TraditionalColors.Split(',');
                                    // A single channel carrying several colors is labelled "Multi"
                                    // instead of naming every color.
                                    if (channelsPerNode == 1 && channelColors.Length > 1)
                                    {
                                        colorNames.Add("Multi");
                                    }
                                    else
                                    {
                                        colorNames.AddRange(channelColors);
                                    }
                                }
                                break;
                            }
                    }

                    // Individual channels are not capped by MaxChannels, so they never wrap into
                    // the next unit or universe.
                    var maxChannels = IndividualChannels ? int.MaxValue : MaxChannels;

                    for (var s = 0; s < numberStrings; s++)
                    {
                        for (var c = 0; c < channelsPerNode; c++)
                        {
                            // The first channel is anchored by row 0 and only its end is
                            // recalculated; every later channel is derived from its predecessor.
                            if (chanIdx == 0)
                            {
                                if (ChannelInfo.ChannelList.Count == 0)
                                {
                                    ChannelInfo.ChannelList.Add(new ChannelGridItem(0, 1, 1));
                                }
                                ChannelInfo.ChannelList[0].UpdateEndChannel(1, maxChannels);
                            }
                            else if (chanIdx < ChannelInfo.ChannelList.Count)
                            {
                                var prev = ChannelInfo.ChannelList[chanIdx - 1];
                                ChannelInfo.ChannelList[chanIdx].Update(prev, 1, maxChannels, IndividualChannels, sepID);
                            }
                            else
                            {
                                // Past the end of the list a new row is created from the last row,
                                // starting one circuit after its end circuit.
                                var prev = ChannelInfo.ChannelList[ChannelInfo.ChannelList.Count - 1];
                                var newChan = new ChannelGridItem(ChannelInfo.ChannelList[^1].LorNetwork, prev.StartUnitUniv, prev.EndCircuit + 1);
                                newChan.Update(prev, 1, maxChannels, IndividualChannels, sepID);
                                ChannelInfo.ChannelList.Add(newChan);
                            }

                            // Color names repeat per string: channel c of every string gets
                            // colorNames[c]; with fewer names than channels the rest keep their
                            // old name.
                            if (c < colorNames.Count)
                            {
                                ChannelInfo.ChannelList[chanIdx].ColorName = colorNames[c];
                            }
                            ++chanIdx;
                        }
                    }

                    // Rows beyond the last computed channel belong to removed strings or channels
                    // and are trimmed.
                    while (ChannelInfo.ChannelList.Count > chanIdx)
                    {
                        ChannelInfo.ChannelList.RemoveAt(chanIdx);
                    }

                    break;

                case ChannelGridFormats.EntryPerString:

                    // One grid row per string in this format; extra rows from a previous, larger
                    // shape are dropped first.
                    while (ChannelInfo.ChannelList.Count > numberStrings)
                    {
                        ChannelInfo.ChannelList.RemoveAt(numberStrings);
                    }

                    var totalNodes = nodesPerString.Sum();
                    // Rows are recalculated only when the channels per node or total node count
                    // changed since the last pass, or when forced; the cached counts start at -1
                    // so the first pass always runs.
                    if (channelsPerNode != lastChannelsPerNode || totalNodes != lastNodeCount || forceRecalcExistingRows)
                    {
                        if (ChannelInfo.ChannelList.Count > 0 && nodesPerString.Count > 0)
                        {
                            ChannelInfo.ChannelList[0].UpdateEndChannel(nodesPerString[0] * channelsPerNode, MaxChannels);
                        }
                        
                        for (var s = 1; s < ChannelInfo.ChannelList.Count; s++)
                        {
                            // Example: 50 nodes on string 2 at 3 channels per node gives 150
                            // channels for that row.
                            var chans = nodesPerString[s] * channelsPerNode;
                            var prev = ChannelInfo.ChannelList[s - 1];
                            ChannelInfo.ChannelList[s].Update(prev, chans, MaxChannels, IndividualChannels, sepID);
                        }

                        lastChannelsPerNode = channelsPerNode;
                        lastNodeCount = totalNodes;
                    }

                    // display a channel grid row for any of the remaining nodes/strings
                    while (ChannelInfo.ChannelList.Count < numberStrings)
                    {
                        var stringChans = nodesPerString[ChannelInfo.ChannelList.Count] * channelsPerNode;
                        // With no rows yet, a seed ending at circuit 0 makes the first new row
                        // start at circuit 1.
                        var lastItem = ChannelInfo.ChannelList.Count > 0 ? ChannelInfo.ChannelList[^1] : new ChannelGridItem(0, 1, 0);
                        var next = new ChannelGridItem(lastItem.LorNetwork, lastItem.StartUnitUniv, lastItem.EndCircuit + 1);
                        next.Update(lastItem, stringChans, MaxChannels, IndividualChannels, sepID);
                        ChannelInfo.ChannelList.Add(next);
                    }

                    break;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "{function}: Name={Name}, StringType={StringDescription} Shape={ShapeName}, Fmt={fmt}, SepIds={sid}, NumStrings={numberStrings}, channelsPerNode={channelsPerNode}, nodesPerString={nodesPerString}", 
                nameof(UpdateChannelGrid2), Name, StringDescription, ShapeName, ChannelInfo.ChannelGridFormat.ToString(), sepID, numberStrings, channelsPerNode, string.Join(',', nodesPerString));
            // The exception is logged with the prop's layout details and then rethrown unchanged.
            throw;
        }
    }

    /// <summary>
    /// Converts this color/point to screen coordinates
    /// </summary>
    /// <param name="nodes">The points</param>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    internal void UpdateScreenCoordinates(IReadOnlyCollection<PropNodeClass> nodes)
    {
        var lit = 0;

        // With no nodes or no shape the boundaries are set to -1 and the prop counts as not
        // visible.
        if (nodes == null || nodes.Count == 0 || ShapeObject == null)
        {
            boundaryLeft = -1f;
            boundaryRight = -1f;
            boundaryBottom = -1f;
            boundaryTop = -1f;
        }
        else
        {
            // The boundaries start at opposite extremes so the first node sets all four.
            boundaryLeft = 1e8f;
            boundaryRight = -1e8f;
            boundaryBottom = 1e8f;
            boundaryTop = -1e8f;

            foreach (var node in nodes)
            {
                // UpdateNode returns how many bulbs of that node are lit; their sum is TotalBulbs,
                // and the prop is visible when it is above zero.
                lit += ShapeObject.UpdateNode(node);
                boundaryLeft = Math.Min(boundaryLeft, node.NodeBoundaryLeft);
                boundaryRight = Math.Max(boundaryRight, node.NodeBoundaryRight);
                boundaryBottom = Math.Min(boundaryBottom, node.NodeBoundaryBottom);
                boundaryTop = Math.Max(boundaryTop, node.NodeBoundaryTop);
            }
        }

        isVisible = lit > 0;
        TotalBulbs = lit;
    }

    /// <summary>
    ///     write out the collection items for the xml file
    /// </summary>
    /// <param name="writer"></param>
    public override void WriteXmlCollections(XmlWriter writer, LORResult result)
    {
        if (ShapeObject == null)
        {
            throw new InvalidOperationException("Prop has no shape: " + Name);
        }

        // We save out the shape parameters before writing the shape node in case any loading code
        // needs to know about those parms.
        for (var i = 0; i < ShapeObject.ParmCount; ++i)
        {
            var name = GetShapeParmName(i);
            var value = ShapeObject.GetParmValue(i).ToString(CultureInfo.InvariantCulture);
            writer.WriteAttributeString(name, value);
        }

        writer.WriteStartElement(ShapeXmlTag);
        writer.WriteAttributeString("ShapeName", ShapeName);
        ShapeObject.WriteXml(writer);
        writer.WriteEndElement();

        foreach (var chanAlias in channelAliasDictionary)
        {
            // Aliases with an empty name are not written.
            if (!string.IsNullOrEmpty(chanAlias.Value))
            {
                writer.WriteStartElement(ChannelAliasXmlTag);
                writer.WriteAttributeString("row", chanAlias.Key.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("col", chanAlias.Key.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", chanAlias.Value);
                writer.WriteEndElement();
            }
        }
        WriteMotionRowDefaults(writer);
    }

    // extra code to setup submodels

    internal void AddSubProp(PropClass subprop)
    {
        // Protected because we don't want to expose the prop list - but we need it internally for
        // sub model processing

        PropListProtected.Add(subprop);
        // The map is built against the master's channels at this moment and goes stale if either
        // prop's channels change later.
        subprop.UpdateSubPropChannelMap(this);
    }

    internal void ResetPropList()
    {
        // keep the master
        if (PropListProtected.Count > 1)
        {
            PropListProtected.RemoveRange(1, PropListProtected.Count - 1);
        }

        // toss the export channel map
        SubPropChannelMap = null;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void UpdateSubPropChannelMap(PropClass masterProp)
    {
        // make an array of the channel numbers that this subprop sees in it's master.
        // if this subprop has 3 lights, and the master is seeing a fixed "Red1" channel
        // as it's 2nd light, then the array will have a -1, 0, -1 in it. 0 being the index in the channel
        // of the master prop.


        var masterChannels = masterProp.GetAllChannels(TextUtils.Channel2String);
        var subChannelToMasterIdxList = new List<int>();

        // For each of my channels, find the index in the master's list

        var subChannels = GetAllChannels(TextUtils.Channel2String);
        foreach (var chanString in subChannels)
        {
            // A sub channel missing from the master maps to -1; matching compares channel text, so
            // both props must format channels the same way.
            subChannelToMasterIdxList.Add(masterChannels.IndexOf(chanString));
        }

        SubPropChannelMap = subChannelToMasterIdxList.AsReadOnly();
    }

    /// <summary>
    /// Describes a light type
    /// </summary>
    /// <param name="Name"></param>
    /// <param name="StringType"></param>
    /// <param name="TraditionalType"></param>
    public record LightType(string Name, PropStringType StringType, PropTraditionalType TraditionalType);

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public readonly struct StringColorEntry
    {
        public StringColorEntry(string name, SKColor stringColor)
        {
            Name = name;
            StringColor = stringColor;
        }

        public string Name { get; }

        public SKColor StringColor { get; }

        public string XmlString => ColorUtils.ToArgb32(StringColor).ToString("X");
    }
}
