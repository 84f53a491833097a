using System.Globalization;

namespace ZenvoMex.Domain.Resources;

/// <summary>
/// How a resource is deleted: what happens to its dependents, and how long its pods get to stop.
/// </summary>
public sealed record DeletionOptions
{
    private DeletionOptions(DeletionPropagation propagation, int? gracePeriodSeconds)
    {
        Propagation = propagation;
        GracePeriodSeconds = gracePeriodSeconds;
    }

    public DeletionPropagation Propagation { get; }

    /// <summary>Null leaves the grace period to the resource's own default.</summary>
    public int? GracePeriodSeconds { get; }

    /// <summary>Null when the grace period is below zero.</summary>
    public static DeletionOptions? Of(DeletionPropagation propagation, int? gracePeriodSeconds) =>
        gracePeriodSeconds is null or >= 0 ? new DeletionOptions(propagation, gracePeriodSeconds) : null;

    /// <summary>
    /// Reads a grace period: blank gives null (the default), plain digits give seconds; anything
    /// else, such as "-1", "+3" or "1.5", is refused.
    /// </summary>
    public static bool TryParseGracePeriod(string? text, out int? seconds)
    {
        seconds = null;
        if (string.IsNullOrWhiteSpace(text))
            return true;

        if (!int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var parsed))
            return false;

        seconds = parsed;
        return true;
    }
}
