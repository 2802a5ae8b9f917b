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
    /// The network of a name that GetLorNetName gives, or of a plain number; -1 for neither.
    /// </summary>
    public int GetLorNetNumber(string name)
    {
        name = name.Trim();
        for (var network = 0; network < TotalLorNetworks; network++)
        {
            if (string.Equals(GetLorNetName(network), name, StringComparison.OrdinalIgnoreCase))
                return network;
        }

        return int.TryParse(name, out var number) ? number : -1;
    }
}
