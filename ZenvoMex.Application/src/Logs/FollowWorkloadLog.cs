/*
 * Describes a request to follow a workload's log, identified by cluster context, kind, namespace
 * and name; the container is optional and timestamps are off unless set.
 */
using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Logs;

/// <summary>
/// Follows the log of a workload.
/// </summary>
[CountedAsFeature]
public sealed record FollowWorkloadLog : IStreamQuery<Contracts.Logs.WorkloadLogEvent>
{
    public required string Context { get; init; }
    public required string Kind { get; init; }
    public required string Namespace { get; init; }
    public required string Name { get; init; }
    public string? Container { get; init; }
    public bool Timestamps { get; init; }
}
