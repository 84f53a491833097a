using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Reads what the cluster named by the context uses now, as metrics-server reports it.
/// </summary>
public sealed record ReadResourceUsage : IQuery<ResourceUsageView>
{
    public required string Context { get; init; }

    /// <summary>
    /// The namespace to read; null reads across all of them.
    /// </summary>
    public string? Namespace { get; init; }
}
