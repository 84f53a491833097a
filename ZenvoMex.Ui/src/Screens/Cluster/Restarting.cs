using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The set being rolled, left behind when its rollout has been asked of the cluster.</summary>
internal sealed record Restarting
{
    public required ResourceKindView Kind { get; init; }

    public required ResourceSummaryView Row { get; init; }
}

/// <summary>A live request: the set and the revisions it has been offered.</summary>
internal sealed class Revisioning
{
    public required ResourceKindView Kind { get; init; }

    public required ResourceSummaryView Row { get; init; }

    public IReadOnlyList<WorkloadRevisionView> Revisions { get; set; }

    public bool Sending { get; set; }

    public string? Refusal { get; set; }
}
