using System;

namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// The span of recorded history a cluster actually holds for usage statistics.
/// Pure value.
/// </summary>
/// <remarks>
/// <see cref="Since"/> is the oldest recorded sample; <see cref="Until"/> the
/// newest.
/// </remarks>
public sealed record UsageCoverage
{
    /// <summary>The oldest recorded sample — the earliest a window may reach.</summary>
    public required DateTimeOffset Since { get; init; }

    /// <summary>The newest recorded sample — a window has no value past this.</summary>
    public required DateTimeOffset Until { get; init; }
}
