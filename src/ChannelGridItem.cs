using System.Globalization;

namespace ZenriVel.Preview;

/// <summary>
/// One row of a prop's channel grid: network, unit (the universe for DMX), first and last circuit,
/// carry-over and color, written "network,unit,first,last,carry,color".
/// </summary>
public class ChannelGridItem
{
    public ChannelGridItem(int lorNetwork, int startUnitUniv, int startCircuit)
    {
        LorNetwork = lorNetwork;
        StartUnitUniv = EndUnitUniv = startUnitUniv;
        StartCircuit = EndCircuit = startCircuit;
    }

    /// <summary>
    /// Reads a row from its fields; the unit is in numberBase (16 for LOR units). A last circuit
    /// below the first one lies in the next unit.
    /// </summary>
    public ChannelGridItem(string[] fields, int numberBase)
    {
        LorNetwork = NetworkPreferences.Instance.GetLorNetNumber(fields[0]);
        if (LorNetwork < 0)
            throw new FormatException("Unknown network: " + fields[0]);
        StartUnitUniv = Convert.ToInt32(fields[1].Trim(), numberBase);
        StartCircuit = int.Parse(fields[2], CultureInfo.InvariantCulture);
        EndCircuit = int.Parse(fields[3], CultureInfo.InvariantCulture);
        EndUnitUniv = EndCircuit < StartCircuit ? StartUnitUniv + 1 : StartUnitUniv;
        CarryOver = fields.Length > 4 && int.TryParse(fields[4], CultureInfo.InvariantCulture, out var carryOver) ? carryOver : 0;
        ColorName = fields.Length > 5 ? fields[5] : string.Empty;
    }

    public int LorNetwork { get; set; }

    public int StartUnitUniv { get; set; }

    public int StartCircuit { get; private set; }

    public int EndUnitUniv { get; private set; }

    public int EndCircuit { get; private set; }

    public int CarryOver { get; }

    public string ColorName { get; set; } = string.Empty;

    public long SortValueLOR => ((long)LorNetwork << 40) + SortValueDMX;

    public long SortValueDMX => ((long)StartUnitUniv << 20) + StartCircuit;

    /// <summary>
    /// Unless individual, starts this row just after prev (on a new unit when separateIds), then
    /// sets its end for the given channel count.
    /// </summary>
    public void Update(ChannelGridItem prev, int channels, int maxChannels, bool individual, bool separateIds)
    {
        if (!individual)
        {
            LorNetwork = prev.LorNetwork;
            if (separateIds)
            {
                StartUnitUniv = prev.EndUnitUniv + 1;
                StartCircuit = 1;
            }
            else
            {
                (StartUnitUniv, StartCircuit) = FromIndex(ToIndex(prev.EndUnitUniv, prev.EndCircuit, maxChannels) + 1, maxChannels);
            }
        }

        UpdateEndChannel(channels, maxChannels);
    }

    /// <summary>
    /// Sets the end for the given channel count, going on to the next unit or universe after
    /// maxChannels circuits.
    /// </summary>
    public void UpdateEndChannel(int channels, int maxChannels)
    {
        (EndUnitUniv, EndCircuit) = FromIndex(ToIndex(StartUnitUniv, StartCircuit, maxChannels) + channels - 1, maxChannels);
    }

    public string SerializedString(string format) =>
        string.Format(CultureInfo.InvariantCulture, format, NetworkPreferences.Instance.GetLorNetName(LorNetwork),
            StartUnitUniv, StartCircuit, EndCircuit, CarryOver == 0 ? string.Empty : CarryOver, ColorName);

    private static long ToIndex(int unit, int circuit, int maxChannels) => (unit - 1L) * maxChannels + circuit - 1;

    private static (int Unit, int Circuit) FromIndex(long index, int maxChannels) =>
        ((int)(index / maxChannels) + 1, (int)(index % maxChannels) + 1);
}
