using System.Globalization;

namespace ZenriVel.DotNetShared;

public static class TextUtils
{
    public delegate string Channel2StringHandler(ChannelStruct channel);

    /// <summary>
    /// A channel as text: a letter for the device type, then network, hex unit and circuit, e.g.
    /// "L0.01.5". ChannelStruct.FromChannelString reads it back.
    /// </summary>
    public static string Channel2String(ChannelStruct channel) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{ChannelStruct.DeviceLetter(channel.DeviceType)}{channel.NetworkNumber}.{channel.UnitNumber:X2}.{channel.Circuit}");

    public static bool IsDigitsOnly(string text) => text.Length > 0 && text.All(char.IsAsciiDigit);

    /// <summary>
    /// The numbers of a range list such as "1-5,8"; a descending range such as "5-3" counts down.
    /// </summary>
    public static IEnumerable<int> ParseIntRangeString(string ranges)
    {
        foreach (var part in ranges.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var ends = part.Split('-', StringSplitOptions.TrimEntries);
            if (ends.Length == 1 && int.TryParse(ends[0], out var single))
            {
                yield return single;
            }
            else if (ends.Length == 2 && int.TryParse(ends[0], out var first) && int.TryParse(ends[1], out var last))
            {
                var step = first <= last ? 1 : -1;
                for (var n = first; n != last + step; n += step)
                    yield return n;
            }
        }
    }

    public static string Pluralize(this int count, string noun) => count + " " + (count == 1 ? noun : noun + "s");
}
