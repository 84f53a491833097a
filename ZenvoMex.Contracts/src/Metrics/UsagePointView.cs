/*
 * One timestamped usage sample with average and peak values.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record UsagePointView
{
    public required DateTimeOffset At { get; init; }

    /// <summary>
    /// Averages and maxima are whole numbers, stored as long.
    /// </summary>
    public required long AverageCpuMillicores { get; init; }

    public required long MaxCpuMillicores { get; init; }

    public required long AverageMemoryBytes { get; init; }

    public required long MaxMemoryBytes { get; init; }
}
