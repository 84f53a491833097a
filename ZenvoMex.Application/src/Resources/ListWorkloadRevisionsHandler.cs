/*
 * Answers a revision-history query for one workload. The requested kind is resolved first, and a
 * kind that does not resolve gets a not-revisioned refusal without any call to the cluster
 * gateway. A reading that comes back without revisions becomes a refusal built from its outcome
 * error. Otherwise each revision is turned into a view whose age is measured against the injected
 * clock.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

internal sealed class ListWorkloadRevisionsHandler : IQueryHandler<ListWorkloadRevisions, WorkloadRevisions>
{
    private IClusterGateway _gateway;

    private TimeProvider _time;

    public ListWorkloadRevisionsHandler(IClusterGateway gateway, TimeProvider time)
    {
        _gateway = gateway;
        _time = time;
    }

    public async Task<WorkloadRevisions> HandleAsync(ListWorkloadRevisions query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ResourceKind? kind = WorkloadRevisioning.KindOf(query.Kind);
        if (kind is null)
        {
            return new WorkloadRevisions { Refusal = WorkloadRevisioning.NotRevisioned(query.Kind) };
        }
        RevisionsReading reading = await _gateway.ListRevisionsAsync(query.Context, kind.Type, query.Namespace, query.Name, cancellationToken);
        IReadOnlyList<WorkloadRevision>? revisions = reading.Revisions;
        if (revisions is null)
        {
            return new WorkloadRevisions { Refusal = WorkloadRefusals.Of(reading.Outcome.Error) };
        }
        return new WorkloadRevisions { Revisions = [.. revisions.Select((WorkloadRevision revision) => ViewOf(revision))] };
    }

    /// <summary>
    /// Age is computed against the injected TimeProvider, so the same revision reports a larger age
    /// as that clock advances.
    /// </summary>
    private WorkloadRevisionView ViewOf(WorkloadRevision revision)
    {
        return new WorkloadRevisionView
        {
            Number = revision.Number,
            Age = ResourceViews.AgeOf(revision.CreatedAt, _time),
            Images = revision.Images,
            Cause = revision.Cause,
            Current = revision.Current
        };
    }
}
