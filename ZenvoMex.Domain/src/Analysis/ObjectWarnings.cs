namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One object and how many warning events reference it — the rollup of the Event log the
/// Problems lens consumes. <see cref="Count"/> is the number of events behind one object.
/// </summary>
public sealed record ObjectWarnings
{
    /// <summary>
    /// Names the object that the warning events reference.
    /// </summary>
    public required FindingResource Resource { get; init; }

    /// <summary>
    /// Counts events inside Window only, so older warnings are left out of this number.
    /// </summary>
    public required int Count { get; init; }

    /// <summary>The event's reason ("BackOff", "FailedScheduling") or "" when reporting none.</summary>
    public required string Reason { get; init; }

    /// <summary>
    /// The trailing window the count covers.
    /// </summary>
    public static readonly TimeSpan Window = TimeSpan.FromHours(1);
}
