using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Timeline;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// Returns a chronological, filterable view of activity inside a context's namespace.
/// Read-only.
/// </summary>
public sealed record GetTimeline : IQuery<TimelineView>
{
    /// <summary>The configured context identifier to read.</summary>
    public required string Context { get; init; }

    /// <summary>Namespace to read events from. Optional; <c>null</c>/whitespace uses the context's primary namespace.</summary>
    public string? Namespace { get; init; }

    /// <summary>Optional inclusive lower bound on entry timestamps.</summary>
    public DateTimeOffset? From { get; init; }

    /// <summary>Optional inclusive upper bound on entry timestamps.</summary>
    public DateTimeOffset? To { get; init; }

    /// <summary>Restrict to entries about these resources; empty means no resource filter.</summary>
    public IReadOnlyList<TimelineResourceView> Resources { get; init; } = [];

    /// <summary>Restrict to these severities; empty means no severity filter.</summary>
    public IReadOnlyList<TimelineSeverity> Severities { get; init; } = [];

    /// <summary>Restrict to these entry kinds; empty means no kind filter.</summary>
    public IReadOnlyList<TimelineEntryKind> Kinds { get; init; } = [];

    /// <summary>Optional free-text filter.</summary>
    public string? Text { get; init; }

    /// <summary>Maximum entries to return; <c>null</c> uses the default cap.</summary>
    public int? Limit { get; init; }
}
