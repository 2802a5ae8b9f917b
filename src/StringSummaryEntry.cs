using System;
using static System.StringComparison;

namespace ZenriVel.Preview;

/// <summary>
///     Used to query what the columns in the sortable and groupable Summary window need to show.
/// </summary>
public class StringSummaryEntry
{
    /// <summary>
    ///     Column indexes as if they are a list of properties.
    /// </summary>
    public const int PropNameColumn = 0, ItemNumberColumn = 1, StringDescriptionColumn = 2, BulbShapeColumn = 3,
        MasterDimmableColumn = 4, DimmingCurveColumn = 5, DeviceTypeColumn = 6, NetworkColumn = 7, ChannelRangeColumn = 8,
        ColorColumn = 9,
        MasterPropColumn = 10, TagColumn = 11;

    /// <summary>
    /// One string slot for each column constant, 0..11; the properties store their values here so
    /// they can be compared by index.
    /// </summary>
    private readonly string[] data = new string[12];

    public StringSummaryEntry(PropClass prop)
    {
        Prop = prop;
        PropName = prop.Name;
        StringDescription = prop.StringDescription;
        BulbShape = prop.BulbShape.ToString();
        DimmingCurve = prop.DimmingCurveName;
        MasterDimmable = prop.MasterDimmable;
        DeviceType = prop.DeviceType.ToString();
    }

    public PropClass Prop { get; }

    /// <summary>
    ///     Column access, not actual properties
    /// </summary>
    public string PropName
    {
        get => data[PropNameColumn];
        private init => data[PropNameColumn] = value;
    }

    public string ItemNumber
    {
        get => data[ItemNumberColumn];
        set => data[ItemNumberColumn] = value;
    }

    public string StringDescription
    {
        get => data[StringDescriptionColumn];
        private init => data[StringDescriptionColumn] = value;
    }

    public string BulbShape
    {
        get => data[BulbShapeColumn];
        set => data[BulbShapeColumn] = value;
    }

    public bool MasterDimmable
    {
        // Stored as text, so it sorts as "False"/"True" alongside the other columns.
        get => Convert.ToBoolean(data[MasterDimmableColumn]);
        private init => data[MasterDimmableColumn] = value.ToString();
    }

    public string DimmingCurve
    {
        get => data[DimmingCurveColumn];
        private init => data[DimmingCurveColumn] = value;
    }


    public string DeviceType
    {
        get => data[DeviceTypeColumn];
        private init => data[DeviceTypeColumn] = value;
    }

    public string Network
    {
        get => data[NetworkColumn];
        set => data[NetworkColumn] = value;
    }

    public string ChannelRange
    {
        get => data[ChannelRangeColumn];
        set => data[ChannelRangeColumn] = value;
    }

    public string Color
    {
        get => data[ColorColumn];
        set => data[ColorColumn] = value;
    }

    public string MasterProp
    {
        get => data[MasterPropColumn];
        set => data[MasterPropColumn] = value;
    }

    public string Tag
    {
        get => data[TagColumn];
        set => data[TagColumn] = value;
    }

    /// <summary>
    ///     Look up which column a property is supposed to show it's value in.
    /// </summary>
    /// <param name="propertyName">name of the property</param>
    /// <returns></returns>
    public static int IndexOf(string propertyName)
    {
        // Unknown names give -1, which CompareTo treats as equal.
        return propertyName switch
        {
            nameof(PropName) => PropNameColumn,
            nameof(ItemNumber) => ItemNumberColumn,
            nameof(StringDescription) => StringDescriptionColumn,
            nameof(BulbShape) => BulbShapeColumn,
            nameof(MasterDimmable) => MasterDimmableColumn,
            nameof(DimmingCurve) => DimmingCurveColumn,
            nameof(DeviceType) => DeviceTypeColumn,
            nameof(Network) => NetworkColumn,
            nameof(ChannelRange) => ChannelRangeColumn,
            nameof(Color) => ColorColumn,
            nameof(MasterProp) => MasterPropColumn,
            nameof(Tag) => TagColumn,
            _ => -1
        };
    }

    /// <summary>
    ///     Compare the values of the given column.
    /// </summary>
    /// <param name="other"></param>
    /// <param name="propIndex"></param>
    /// <returns></returns>
    public int CompareTo(StringSummaryEntry other, int propIndex)
    {
        var compareResult = 0;
        if (propIndex >= 0)
            // compare the values in that column.  If they equal, try the rest of the columns.
            while (compareResult == 0 && propIndex < data.Length)
            {
                compareResult = string.Compare(data[propIndex], other.data[propIndex], CurrentCultureIgnoreCase);
                propIndex++;
            }

        return compareResult;
    }
}
