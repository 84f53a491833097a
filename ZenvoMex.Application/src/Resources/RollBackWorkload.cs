/*
 * Rolls a workload back in three steps. It first checks that the kind keeps revisions, then reads
 * the revision list through the gateway so a missing or already-current revision is refused before
 * anything is written, and only then asks the gateway to roll back. Each refusal is returned as
 * the Refusal of a WorkloadRollback, and a WorkloadRollback without one means the rollback was
 * accepted.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Sets a workload back to one of its own earlier revisions, naming that revision.</summary>
public sealed record RollBackWorkload : ICommand<WorkloadRollback>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }

    public required long Revision { get; init; }
}

internal sealed class RollBackWorkloadHandler : ICommandHandler<RollBackWorkload, WorkloadRollback>
{
    private readonly IClusterGateway gateway;

    public RollBackWorkloadHandler(IClusterGateway gateway)
    {
        this.gateway = gateway;
    }

    public async Task<WorkloadRollback> HandleAsync(RollBackWorkload command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var kind = WorkloadRevisioning.KindOf(command.Kind);
        // KindOf gives null for a kind without revisions; the refusal then names the kind as the
        // caller spelled it, and the gateway is never called.
        if (kind is null)
        {
            return new WorkloadRollback { Refusal = WorkloadRevisioning.NotRevisioned(command.Kind) };
        }

        var reading = await gateway.ListRevisionsAsync(command.Context, kind.Type, command.Namespace, command.Name, cancellationToken);
        // Revisions is null only when the reading was built by RevisionsReading.Failed, so Outcome
        // then carries the error passed on here.
        if (reading.Revisions is not { } revisions)
        {
            return new WorkloadRollback { Refusal = WorkloadRefusals.Of(reading.Outcome.Error!) };
        }

        // The invariant culture keeps the number in both messages free of locale separators, so
        // 12000 prints as 12000.
        var revision = command.Revision.ToString(CultureInfo.InvariantCulture);
        // Revisions are matched on exact number, and with duplicates the first match decides;
        // asking for the current revision is refused as IsCurrent.
        var refusal = revisions.FirstOrDefault(r => r.Number == command.Revision) switch
        {
            null => WorkloadRefusals.Of(WorkloadRefusalKind.Missing, $"'{command.Name}' has no revision {revision}."),
            { Current: true } => WorkloadRefusals.Of(WorkloadRefusalKind.IsCurrent, $"Revision {revision} of '{command.Name}' is the current one."),
            _ => null
        };
        if (refusal is not null)
        {
            return new WorkloadRollback { Refusal = refusal };
        }

        // Checking and writing are separate gateway calls, so the revision list may change between
        // them.
        var outcome = await gateway.RollBackAsync(command.Context, kind.Type, command.Namespace, command.Name, command.Revision, cancellationToken);
        return outcome.Error is { } error
            ? new WorkloadRollback { Refusal = WorkloadRefusals.Of(error) }
            : new WorkloadRollback();
    }
}
