using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Timeline;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// How many of the stored entries fall within a cut.
/// </summary>
public sealed record CountTimelineEntries : IQuery<int>
{
    /// <summary>The cluster to count.</summary>
    public required string Context { get; init; }

    /// <summary>The earliest observation kept when cutting.</summary>
    public DateTimeOffset? From { get; init; }

    /// <summary>The latest observation kept when cutting.</summary>
    public DateTimeOffset? To { get; init; }

    /// <summary>Only these severities are kept when cutting.</summary>
    public IReadOnlyList<TimelineSeverity> Severities { get; init; } = [];
}
