namespace ZenriVel.DotNetShared;

/// <summary>
/// Collects the warnings of a save or export.
/// </summary>
public class LORResult
{
    private readonly List<string> warnings = new();

    public IReadOnlyList<string> Warnings => warnings;

    public void AddWarning(string warning) => warnings.Add(warning);
}
