/*
 * Declares the query for one workload's revisions, identified by context, kind name, namespace and
 * name, all required.
 */
using Jalronor.Sdk.Application.Queries;

using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record ListWorkloadRevisions : IQuery<WorkloadRevisions>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }
}
