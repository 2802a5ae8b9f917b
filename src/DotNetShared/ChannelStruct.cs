using System.Globalization;

namespace ZenriVel.DotNetShared;

/// <summary>
/// One output channel: device type, network (the universe for DMX), unit and circuit.
/// </summary>
public struct ChannelStruct
{
    public ChannelStruct(LORDeviceType deviceType)
    {
        DeviceType = deviceType;
        UnitNumber = 1;
        Circuit = 1;
    }

    public LORDeviceType DeviceType { get; set; }

    public int NetworkNumber { get; set; }

    public byte UnitNumber { get; set; }

    public short Circuit { get; set; }

    internal static char DeviceLetter(LORDeviceType deviceType) => deviceType switch
    {
        LORDeviceType.LOR => 'L',
        LORDeviceType.DMX => 'D',
        _ => 'N'
    };

    /// <summary>
    /// Reads the text that TextUtils.Channel2String writes.
    /// </summary>
    public static ChannelStruct FromChannelString(string channelString)
    {
        var parts = channelString.Length > 1 ? channelString[1..].Split('.') : Array.Empty<string>();
        if (parts.Length != 3 || !int.TryParse(parts[0], CultureInfo.InvariantCulture, out var network)
            || !byte.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var unit)
            || !short.TryParse(parts[2], CultureInfo.InvariantCulture, out var circuit))
            throw new FormatException("Invalid channel string: " + channelString);

        var deviceType = channelString[0] switch
        {
            'L' => LORDeviceType.LOR,
            'D' => LORDeviceType.DMX,
            'N' => LORDeviceType.None,
            _ => throw new FormatException("Invalid channel string: " + channelString)
        };
        return new ChannelStruct(deviceType) { NetworkNumber = network, UnitNumber = unit, Circuit = circuit };
    }

    public readonly string ChannelString(TextUtils.Channel2StringHandler handler) => handler(this);

    /// <summary>
    /// The first value out of range, or null when all are valid.
    /// </summary>
    public readonly string? CheckForInvalidValues() => DeviceType switch
    {
        LORDeviceType.LOR when NetworkNumber < 0 || NetworkNumber >= NetworkPreferences.Instance.TotalLorNetworks
            => $"Invalid LOR network {NetworkNumber}",
        LORDeviceType.LOR when UnitNumber < 1 || UnitNumber > 0xF0 => $"Invalid LOR unit id {UnitNumber:X2}",
        LORDeviceType.DMX when NetworkNumber < 1 || NetworkNumber > 999 => $"Invalid DMX universe {NetworkNumber}",
        LORDeviceType.LOR or LORDeviceType.DMX when Circuit < 1 || Circuit > 512 => $"Invalid circuit {Circuit}",
        _ => null
    };

    /// <summary>
    /// Moves to circuit 1 of the next unit, or of the next universe for DMX.
    /// </summary>
    public void IncrUnit()
    {
        if (DeviceType == LORDeviceType.DMX)
            NetworkNumber++;
        else
            UnitNumber++;
        Circuit = 1;
    }

    public override readonly string ToString() => DeviceType switch
    {
        LORDeviceType.LOR => $"LOR {NetworkPreferences.Instance.GetLorNetName(NetworkNumber)} Unit {UnitNumber:X2} Circuit {Circuit}",
        LORDeviceType.DMX => $"DMX Universe {NetworkNumber} Channel {Circuit}",
        _ => "None"
    };
}

/// <summary>
/// The fixed first channel of a legacy mapping.
/// </summary>
public readonly record struct ChannelSettings(LORDeviceType DeviceType, int NetworkNumber, byte UnitNumber, short Circuit);
