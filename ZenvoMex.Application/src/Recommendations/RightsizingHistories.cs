/*
 * Gathers seven days of usage history for each container that the rightsizing policy finds in an
 * inspection. Containers are keyed by their usage series key, and one dispatched GetUsageHistory
 * query fetches every series at once. Each returned series that has a start time is then mapped
 * back to its workload and container as a ContainerHistory.
 */
using Jalronor.Sdk.Application.Dispatching;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Recommendations;
using UsageWindow = ZenvoMex.Contracts.Metrics.UsageWindow;

namespace ZenvoMex.Application.Recommendations;

internal sealed class RightsizingHistories(IDispatcher dispatcher)
{
    private readonly IDispatcher dispatcher = dispatcher;

    public async Task<IReadOnlyList<ContainerHistory>> ReadAsync(
        string context,
        ClusterInspection inspection,
        CancellationToken cancellationToken)
    {
        // Containers that share a series key collapse to the first occurrence, so ToDictionary
        // does not throw on repeated keys and each series is requested only once.
        var containers = RightsizingPolicy.ContainersOf(inspection)
            .Select(each => (
                Reference: RightsizingPolicy.ReferenceOf(each.Workload),
                Container: each.Container.Name))
            .GroupBy(each => UsageSeriesKey.Container(each.Reference, each.Container).Value, StringComparer.Ordinal)
            .ToDictionary(same => same.Key, same => same.First(), StringComparer.Ordinal);

        // With no containers, no query is dispatched and an empty list is returned.
        if (containers.Count == 0)
        {
            return [];
        }

        var history = await dispatcher.QueryAsync<UsageHistoryView>(
            new Metrics.GetUsageHistory
            {
                Context = context,
                Series = [.. containers.Keys],
                Window = UsageWindow.SevenDays
            },
            cancellationToken);

        var histories = new List<ContainerHistory>();

        // Series without a Since value, and keys that were not requested, are skipped, which keeps
        // the Since!.Value and dictionary lookups below from failing.
        foreach (var series in history.Series.Where(series => series.Since.HasValue && containers.ContainsKey(series.Key)))
        {
            // The Prometheus endpoint is copied only when the series came from Prometheus and the
            // response carries an endpoint; otherwise it stays null.
            histories.Add(new ContainerHistory
            {
                Workload = containers[series.Key].Reference,
                Container = containers[series.Key].Container,
                Since = series.Since!.Value,
                Points = [.. series.Points.Select(PointOf)],
                Prometheus = series.Source is UsageSourceKind.Prometheus && history.Prometheus is { } endpoint
                    ? new PrometheusEndpoint
                    {
                        Namespace = endpoint.Namespace,
                        Service = endpoint.Service,
                        Port = endpoint.Port
                    }
                    : null
            });
        }

        return histories;
    }

    private static UsagePoint PointOf(UsagePointView view) => new()
    {
        At = view.At,
        AverageCpu = Cpu.FromMillicores(view.AverageCpuMillicores),
        MaxCpu = Cpu.FromMillicores(view.MaxCpuMillicores),
        AverageMemory = Memory.FromBytes(view.AverageMemoryBytes),
        MaxMemory = Memory.FromBytes(view.MaxMemoryBytes)
    };
}
