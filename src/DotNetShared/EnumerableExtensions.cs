namespace ZenriVel.DotNetShared;

public static class EnumerableExtensions
{
    /// <summary>True when each value is at least the one before it.</summary>
    public static bool IsIncreasingOrder(this IEnumerable<int> values) =>
        values.Zip(values.Skip(1)).All(pair => pair.First <= pair.Second);

    /// <summary>True when each value is at most the one before it.</summary>
    public static bool IsDecreasingOrder(this IEnumerable<int> values) =>
        values.Zip(values.Skip(1)).All(pair => pair.First >= pair.Second);
}
