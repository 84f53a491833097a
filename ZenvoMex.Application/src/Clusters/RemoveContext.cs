using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>Deletes a cluster context outright — the context plus the
/// cluster and the user below it.
///
/// The name alone is ambiguous (see <see cref="Check.ContextRemoval"/>), so the
/// handler reads the file again and re-checks right before it removes. A
/// dialog another program changed while it was open fails there rather than
/// when the person chose.
///
/// The learned metrics-source record of the context goes with it. A source
/// still in use is never deleted from under the screen that queries it; one
/// that is gone has nothing to query and nothing to forget.</summary>
public sealed record RemoveContext : ICommand<ContextChange>
{
    /// <summary>The name as the Contexts tab shows it.</summary>
    public required string Context { get; init; }
}

/// <summary>
/// Order matters: the context is looked up again, removed from the kubeconfig, and only then are
/// its stored records cleared. Any refusal returns before a store is touched.
/// </summary>
internal sealed class RemoveContextHandler : ICommandHandler<RemoveContext, ContextChange>
{
    private IKubeconfigWriter writer;
    private IUsageHistoryStore histories;
    private IMetricsSourceStore sources;
    private PrometheusFindings findings;
    private ITimelineStore timelines;
    private IAnalysisSuppressionsStore suppressions;

    public RemoveContextHandler(IKubeconfigWriter writer, IUsageHistoryStore histories, IMetricsSourceStore sources, PrometheusFindings findings, ITimelineStore timelines, IAnalysisSuppressionsStore suppressions)
    {
        this.writer = writer;
        this.histories = histories;
        this.sources = sources;
        this.findings = findings;
        this.timelines = timelines;
        this.suppressions = suppressions;
    }

    public async Task<ContextChange> HandleAsync(
        RemoveContext command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // When no declaration comes back, the lookup outcome's error becomes the refusal and
        // nothing is removed.
        var reading = await writer.FindAsync(command.Context, cancellationToken);
        if (reading.Declaration is not { } declaration)
        {
            return new ContextChange { Refusal = ContextRefusals.Of(reading.Outcome.Error!) };
        }

        // A refused write returns here, so usage history, metrics source, timeline, findings and
        // suppressions stay for a context that still exists.
        var write = await writer.RemoveAsync(declaration, cancellationToken);
        if (write.Error is { } error)
        {
            return new ContextChange { Refusal = ContextRefusals.Of(error) };
        }

        // The cluster is gone, so the form describing it — what the graph drew
        // and the click-through opened — has nothing left to describe, and
        // where it lived on the window everyone sees goes with it. Failing to
        // forget either is the usual failure: the cluster is already gone, and
        // reporting that would say it was not.
        await histories.DeleteAsync(command.Context, cancellationToken);

        // ... and what it reads its usage from. A source still in use is never
        // deleted from under the screen that queries it; one that is gone has
        // nothing to query and nothing to forget.
        await sources.DeleteAsync(command.Context, cancellationToken);

        // The dated record goes with the cluster too — and with it the slider
        // sitting where it was last dragged. A dead cluster finds nobody
        // dragging it back; one that is gone has nowhere to stand.
        await timelines.DeleteAsync(command.Context, cancellationToken);

        // The seen-set goes with the cluster: it names things that no longer
        // exist, and a cluster rebuilt under the same name keeps whatever it
        // was told before — which would open it already reduced, without
        // saying that its things were ruled out for good.
        findings.Forget(command.Context);
        // Suppressions are keyed by the context name too. Left behind, they would apply again to a
        // cluster later saved under the same name.
        await suppressions.DeleteAsync(command.Context, cancellationToken);

        // An empty change reports success. The store deletes' results are not inspected, so this
        // reflects only the kubeconfig write.
        return new ContextChange();
    }
}
