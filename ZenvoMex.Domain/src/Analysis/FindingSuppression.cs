using System;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// An acknowledgement of a finding — "yes, we know, leave it".
/// </summary>
public sealed record FindingSuppression
{
    /// <summary>The Id of a <see cref="FindingRule"/>.</summary>
    public required string Rule { get; init; }

    /// <summary>What the suppression is about; <see langword="null"/> when it covers every resource the rule flags.</summary>
    public SuppressedResource? Resource { get; init; }

    /// <summary>When the finding was acknowledged.</summary>
    public required DateTimeOffset At { get; init; }

    /// <summary>Whether this suppression acknowledges <paramref name="finding"/>.</summary>
    public bool Covers(Finding finding)
    {
        // A null finding throws rather than answering false, so callers must filter nulls before
        // asking.
        ArgumentNullException.ThrowIfNull(finding);
        // The rule id match is ordinal and case-sensitive, so "Pod-Crash-Loop" never covers
        // "pod-crash-loop". A null Resource acts as a wildcard over every resource the rule flags,
        // whereas Ignores below uses record equality and treats null only as equal to null.
        return string.Equals(Rule, finding.Rule.Id, StringComparison.Ordinal)
            && (Resource is null || Resource.Is(finding.Resource));
    }

    /// <summary>Whether this suppression is of <paramref name="resource"/> under <paramref name="rule"/>.</summary>
    public bool Ignores(string rule, SuppressedResource resource) =>
        string.Equals(Rule, rule, StringComparison.Ordinal) && Resource == resource;
}
