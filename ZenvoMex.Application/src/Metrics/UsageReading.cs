using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>A reading of the cluster's usage, or the reason there is none.</summary>
public sealed class UsageReading
{
    private UsageReading(UsageSnapshot? snapshot, UsageAvailability availability)
    {
        Snapshot = snapshot;
        Availability = availability;
    }

    /// <summary>The reading, or null when it failed.</summary>
    public UsageSnapshot? Snapshot { get; }

    /// <summary>The availability that came with the reading - for a failed one, why it failed.</summary>
    public UsageAvailability Availability { get; }

    /// <summary>A reading that happened - possibly an empty one.</summary>
    public static UsageReading Read(UsageSnapshot snapshot, UsageAvailability availability)
    {
        // A successful reading always holds a snapshot, which lets callers treat a null Snapshot
        // as meaning failure.
        ArgumentNullException.ThrowIfNull(snapshot);
        return new UsageReading(snapshot, availability);
    }

    /// <summary>A usage reading that did not happen - and the answer says why. <paramref name="availability"/> must
    /// not be <see cref="UsageAvailability.Available"/>.</summary>
    public static UsageReading Failed(UsageAvailability availability)
    {
        // Available is the one value a failure may not carry, so a null Snapshot always comes with
        // a reason for its absence.
        if (availability == UsageAvailability.Available)
        {
            throw new ArgumentOutOfRangeException(nameof(availability), availability,
                "A reading that failed has a reason.");
        }

        return new UsageReading(null, availability);
    }
}
