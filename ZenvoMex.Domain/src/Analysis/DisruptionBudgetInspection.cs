using System.Collections.Generic;

namespace ZenvoMex.Domain.Analysis;

/// <summary>A <c>PodDisruptionBudget</c> together with the one fact analysis needs a budget is not: whether it permits any disruption at all.</summary>
/// <remarks>
/// A budget's effect is <em>relative</em>, so whether it permits disruption right now depends on how many pods its selector matches and how many of
/// those are healthy - neither of which is fixed in the manifest. The API records the answer in the object's status, so it is read from there
/// rather than re-derived.
/// </remarks>
public sealed record DisruptionBudgetInspection
{
    /// <summary>
    /// The kind and API version together identify the budget's type, so both must change together
    /// if the budget is read from another API group.
    /// </summary>
    public const string Kind = "PodDisruptionBudget";

    public const string ApiVersion = "policy/v1";

    /// <summary>The status condition type that says whether disruption is allowed.</summary>
    public const string DisruptionAllowed = "DisruptionAllowed";

    public required string Namespace { get; init; }

    /// <remarks>PDBs are namespaced, so a bare name is not an identity.</remarks>
    public required string Name { get; init; }

    public required System.DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// Null when the manifest omits a selector, which makes Guards return false for every label
    /// set.
    /// </summary>
    public LabelSelector Selector { get; init; }

    /// <summary>The spec's <c>minAvailable</c>, carried as a string because it accepts a percentage as readily as a count.</summary>
    public string MinAvailable { get; init; }

    /// <summary>The spec's <c>maxUnavailable</c>, for the same reason <see cref="MinAvailable"/> is a string.</summary>
    public string MaxUnavailable { get; init; }

    /// <summary>
    /// Read from status as the API reports it; zero means no voluntary eviction is currently
    /// permitted by this budget.
    /// </summary>
    public int DisruptionsAllowed { get; init; }

    public int CurrentHealthy { get; init; }

    /// <summary>
    /// CurrentHealthy and ExpectedPods are status counts, so they can lag the cluster; e.g. 3
    /// healthy of 4 expected with minAvailable 3 allows zero disruptions.
    /// </summary>
    public int ExpectedPods { get; init; }

    /// <summary>
    /// Null when the status carries no condition of type DisruptionAllowed.
    /// </summary>
    public InspectedCondition Allowed { get; init; }

    /// <summary>Whether <paramref name="labels"/> fall within this budget's scope.</summary>
    /// <remarks><c>false</c> when the selector is absent rather than vacuously true: policy/v1 reserves that for <c>{}</c>, never an omission.</remarks>
    public bool Guards(IReadOnlyDictionary<string, string> labels)
        => Selector?.Matches(labels) ?? false;
}
