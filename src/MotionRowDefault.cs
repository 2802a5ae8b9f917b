namespace ZenriVel.Preview;

/// <summary>
/// A motion row that a prop or group offers by default: a name and the subregion it covers.
/// </summary>
public class MotionRowDefault : IMotionRow
{
    public MotionRowDefault(string? id)
    {
        Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
    }

    public string Id { get; }

    public string Name { get; set; } = string.Empty;

    public SubregionDef Subregion { get; } = new();

    public int EventCount => 0;

    public string DefaultId => Id;

    public MotionRowDefault Clone(bool newId)
    {
        var clone = new MotionRowDefault(newId ? null : Id) { Name = Name };
        clone.Subregion.UpdateFrom(Subregion);
        return clone;
    }
}
