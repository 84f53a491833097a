/*
 * Query naming the context, namespace, pod and container whose log is streamed as PodLogEvent
 * items; Previous and Timestamps default to false.
 */
using ZenvoMex.Contracts.Logs;

using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Logs;

/// <summary>Open a pod container's log as it is written.</summary>
[CountedAsFeature]
public sealed record FollowPodLog : IStreamQuery<PodLogEvent> {
    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required string Pod { get; init; }

    public required string Container { get; init; }

    public bool Previous { get; init; }

    public bool Timestamps { get; init; }
}
