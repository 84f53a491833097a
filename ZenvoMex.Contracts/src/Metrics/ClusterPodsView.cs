/*
 * Immutable pod counts that must all be set in an object initializer.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record ClusterPodsView
{
    public required int Total { get; init; }

    public required int Running { get; init; }

    public required int Pending { get; init; }

    public required int Failed { get; init; }

    public required int Succeeded { get; init; }

    /// <summary>
    /// Unlike the int counts above, Restarts is a long.
    /// </summary>
    public required long Restarts { get; init; }
}
