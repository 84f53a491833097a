namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A replica-scaler's reading of how far it can reach.
/// </summary>
/// <remarks>
/// Replica counts are whole workloads.
/// </remarks>
public sealed record AutoscalerSnapshot : ResourceSnapshot
{
    /// <summary>
    /// How many workloads the scaler has placed now.
    /// </summary>
    public required int Current { get; init; }

    /// <summary>
    /// The fewest workloads the scaler will settle for.
    /// </summary>
    public required int Least { get; init; }

    /// <summary>
    /// The most it will reach for.
    /// </summary>
    public required int Most { get; init; }

    /// <summary>
    /// What it scales the workloads of.
    /// </summary>
    public required string Target { get; init; }

    /// <summary>
    /// Whether at one of its bounds already, when the scaler says so.
    /// </summary>
    public bool ScalingLimited { get; init; }
}
