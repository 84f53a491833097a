using System;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A workload's replica count: a number from zero to <see cref="Most"/>.
/// </summary>
public sealed record Replicas
{
    public const int Most = 1000;

    private Replicas(int count)
    {
        Count = count;
    }

    public int Count { get; }

    public static Replicas? Of(int count)
    {
        // Both ends are inclusive: 0 and 1000 give a value, while -1 and 1001 give null.
        return count is >= 0 and <= Most ? new Replicas(count) : null;
    }

    /// <summary>
    /// For example, " 12 " and "0012" give 12. "+3", "1,000", null and anything above int.MaxValue
    /// give null.
    /// </summary>
    public static Replicas? Parse(string? text)
    {
        // Plain invariant digits only: no sign, no separators; the range is left to Of.
        return int.TryParse(text?.Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var count)
            ? Of(count)
            : null;
    }
}
