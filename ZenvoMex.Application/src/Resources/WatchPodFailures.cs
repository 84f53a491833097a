/*
 * Requests a stream of pod failure views for one cluster context, optionally narrowed to a
 * namespace.
 */
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record WatchPodFailures : IStreamQuery<PodFailureView>
{
    public required string Context { get; init; }

    public string? Namespace { get; init; }
}
