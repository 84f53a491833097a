using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Metrics;

/// <summary>ASK AGAIN where the Prometheus on this cluster is.
/// <para>The search is repeated through <see cref="PrometheusFindings"/>, so a Prometheus
/// installed after the first search can still be found. The answer is the same view a read
/// of the metrics sources gives.</para></summary>
public sealed record SearchPrometheus : ICommand<MetricsSourcesView>
{
    /// <summary>The cluster the renderer is looking at.</summary>
    public required string Context { get; init; }
}

/// <summary>TELLS the renderer whether a Prometheus could be there - by searching again,
/// when searching is possible - and where it is.</summary>
internal sealed class SearchPrometheusHandler : ICommandHandler<SearchPrometheus, MetricsSourcesView>
{
    private readonly UsageHistorySources sources;

    public SearchPrometheusHandler(UsageHistorySources sources) => this.sources = sources;

    public Task<MetricsSourcesView> HandleAsync(SearchPrometheus command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The handler adds nothing beyond the null check; whether a search actually runs, and what
        // the view reports when it cannot, is decided entirely by the sources.
        return sources.SearchAgainAsync(command.Context, cancellationToken);
    }
}
