using System;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One observed problem. Carries the rule's <em>detail</em> and not its <em>subject</em>: words like "init container failed" belong in the
/// interface, which addresses findings by identifier and alongside the subject they concern.
/// </summary>
public sealed record Finding
{
    /// <summary>
    /// Severity and Category below are read through this, so a null rule would make them throw
    /// despite required.
    /// </summary>
    public required FindingRule Rule { get; init; }

    /// <summary>
    /// Also the join key for the interface, so two findings about one object must carry equal
    /// resources.
    /// </summary>
    public required FindingResource Resource { get; init; }

    /// <summary>The container the finding concerns, for findings that refer to one.</summary>
    /// <remarks>
    /// A relocatable name and not an object identity: it is meaningful only alongside <see cref="Resource"/>. Null for findings about the pod as a whole.
    /// </remarks>
    public string Container { get; init; }

    /// <summary>Which facet of <see cref="Resource"/> the finding concerns when it is neither the whole resource nor a container.</summary>
    public string Part { get; init; }

    /// <summary>Terse supporting detail in the data's own terms.</summary>
    /// <remarks>Never surfaced verbatim as an identifier -- the rule id and category are; this is what makes one finding of a rule distinguishable from the next.</remarks>
    public string Detail { get; init; }

    /// <summary>The other objects the condition is partially about, named in the manifest's own terms.</summary>
    /// <remarks>
    /// Carried as a reference rather than an embedded copy of the other object's condition: what a reader acts on is the referenced object's own
    /// current state.
    /// </remarks>
    public string Related { get; init; }

    /// <summary>How many of <see cref="Total"/> a partial condition actually reports, where that is known.</summary>
    /// <remarks>
    /// Kept <c>null</c> when the value cannot be reached, so that <c>0</c> is never the spelling of "the count is missing".
    /// </remarks>
    public int? Count { get; init; }

    /// <summary>The total <see cref="Count"/> is measured against, where that is known.</summary>
    /// <remarks>Null rather than zero for the same reason <see cref="Count"/> is: "there are none" is a claim, and a missing value has not said it.</remarks>
    public int? Total { get; init; }

    /// <summary>
    /// When the underlying event or state was observed, where the data records it; null otherwise
    /// rather than the analysis time.
    /// </summary>
    public DateTimeOffset? At { get; init; }

    /// <summary>A derived <em>judgement</em> about a container rather than an observation of one.</summary>
    /// <remarks>
    /// Everything else a finding carries is a statement of what was read: this one states what the reading <em>implies a value should be</em>.
    /// Like <see cref="Container"/>, it is meaningful only alongside <see cref="Resource"/>.
    /// </remarks>
    public ContainerRecommendation Recommendation { get; init; }

    /// <remarks>Projected from the rule so the two can never drift.</remarks>
    public FindingSeverity Severity => Rule.Severity;

    /// <summary>
    /// Projected from the rule for the same reason as Severity.
    /// </summary>
    public FindingCategory Category => Rule.Category;
}
