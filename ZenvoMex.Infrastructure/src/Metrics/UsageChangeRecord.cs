using ZenvoMex.Domain.Metrics;
using ZenvoMex.Infrastructure.Storage;

namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>
/// A persisted revision's new samples, one list per metric. The unit
/// <see cref="ContextFiles{TValue,TRecord,TChange}"/> reads.
/// </summary>
internal sealed record UsageChangeRecord
{
    /// <summary>
    /// Keyed by metric name; each list holds only the samples added in one revision, not the whole
    /// series.
    /// </summary>
    public required IReadOnlyDictionary<string, IReadOnlyList<long>> Samples { get; init; }
}
