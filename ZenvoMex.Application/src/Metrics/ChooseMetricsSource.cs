/*
 * Carries a request to choose the usage-history source for a context and hands it to
 * UsageHistorySources, which returns the resulting sources view.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Metrics;

namespace ZenvoMex.Application.Metrics;

public sealed record ChooseMetricsSource : ICommand<MetricsSourcesView>
{
    public required string Context { get; init; }
    public required MetricsSourceView Source { get; init; }
}

internal sealed class ChooseMetricsSourceHandler(UsageHistorySources sources) : ICommandHandler<ChooseMetricsSource, MetricsSourcesView>
{
    private readonly UsageHistorySources sources = sources;

    public Task<MetricsSourcesView> HandleAsync(ChooseMetricsSource command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // SourceOf turns the contract view into the source value that ChooseAsync takes, and the
        // task is returned without being awaited.
        return sources.ChooseAsync(command.Context, UsageHistorySources.SourceOf(command.Source), cancellationToken);
    }
}
