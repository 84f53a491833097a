/*
 * A keyed series of usage points with its own start and source.
 */
namespace ZenvoMex.Contracts.Metrics;

public sealed record UsageSeriesView
{
    public required string Key { get; init; }

    public DateTimeOffset? Since { get; init; }

    /// <summary>
    /// Empty, never null, when unset.
    /// </summary>
    public IReadOnlyList<UsagePointView> Points { get; init; } = Array.Empty<UsagePointView>();

    public UsageSourceKind Source { get; init; }
}
