/*
 * Immutable node counts, each required in an object initializer; no relation among the four is
 * enforced here.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record ClusterNodesView
{
    public required int Total { get; init; }

    public required int Ready { get; init; }

    public required int NotReady { get; init; }

    public required int Unschedulable { get; init; }
}
