namespace ZenriVel.DotNetShared;

/// <summary>
/// The LOR networks: network 0 is "Regular", the others "Aux A", "Aux B" and so on.
/// </summary>
public class NetworkPreferences
{
    public static NetworkPreferences Instance { get; } = new NetworkPreferences();

    public int TotalLorNetworks { get; set; } = 17;

    public string GetLorNetName(int network) =>
        network == 0 ? "Regular" : "Aux " + (char)('A' + network - 1);

    /// <summary>
    /// The network of a name that GetLorNetName gives; -1 for none.
    /// </summary>
    public int GetLorNetNumber(string name)
    {
        for (var network = 0; network < TotalLorNetworks; network++)
        {
            if (string.Equals(GetLorNetName(network), name.Trim(), StringComparison.OrdinalIgnoreCase))
                return network;
        }

        return -1;
    }
}
