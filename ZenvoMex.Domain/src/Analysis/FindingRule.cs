using System;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// The <em>rule</em> a finding came from: its identifier, severity and category are the rule's own, and a finding projects them rather than
/// carrying a copy.
/// </summary>
public sealed record FindingRule
{
    /// <summary>
    /// The stable identifier the interface addresses findings by; two rules sharing an id would
    /// merge.
    /// </summary>
    public required string Id { get; init; }

    public required FindingSeverity Severity { get; init; }

    public required FindingCategory Category { get; init; }

    /// <summary>
    /// Optional; null when the rule has no reference page.
    /// </summary>
    public Uri Documentation { get; init; }
}
