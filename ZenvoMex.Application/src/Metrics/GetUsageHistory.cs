/*
 * Builds the usage history for one context and window by merging two reads of the same request.
 * Prometheus is used when the context has an endpoint and that endpoint answers, and the sampled
 * history is always read as a fallback. Both reads share one UsageHistoryAsk built from the query
 * and the current UTC time of the injected TimeProvider. Each requested series is then taken from
 * Prometheus if present, otherwise from the sampled history, otherwise left as an empty view. The
 * result also reports which endpoint exists and whether it failed to answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Metrics;
using UsageWindow = ZenvoMex.Domain.Metrics.UsageWindow;

namespace ZenvoMex.Application.Metrics;

/// <summary>The recorded historical usage, series by series, for one of the windows.</summary>
public sealed record GetUsageHistory : IQuery<UsageHistoryView>
{
    public required string Context { get; init; }

    /// <summary>
    /// The series wished for, by their key (see <see cref="UsageSeriesKey.Cluster" />,
    /// <see cref="UsagePrefixes.NodePrefix" />, <see cref="UsagePrefixes.PodPrefix" />). None is the
    /// cluster itself.
    /// </summary>
    public IReadOnlyList<string> Series { get; init; } = [];

    public required ZenvoMex.Contracts.Metrics.UsageWindow Window { get; init; }
}

internal sealed class GetUsageHistoryHandler : IQueryHandler<GetUsageHistory, UsageHistoryView>
{
    private readonly SampledUsageHistory _sampled;
    private readonly UsageHistorySources _sources;
    private readonly TimeProvider _time;

    public GetUsageHistoryHandler(SampledUsageHistory sampled, UsageHistorySources sources,
        TimeProvider time)
    {
        _sampled = sampled;
        _sources = sources;
        _time = time;
    }

    public async Task<UsageHistoryView> HandleAsync(GetUsageHistory query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        UsageWindow window = WindowOf(query.Window);
        // An empty Series list means the cluster series alone, so the ask and the result below
        // always have at least one key.
        IReadOnlyList<string> requested = query.Series.Count > 0
            ? query.Series
            : [UsageSeriesKey.Cluster.Value];
        // Keys that Parse rejects are dropped by OfType, and repeats are collapsed by Distinct.
        // The loop below still walks the raw requested strings, so a rejected or repeated key
        // still gets its own view.
        UsageHistoryAsk ask = new UsageHistoryAsk
        {
            Context = query.Context,
            Keys = requested
                .Select(UsageSeriesKey.Parse)
                .OfType<UsageSeriesKey>()
                .Distinct()
                .ToArray(),
            Window = window,
            Now = _time.GetUtcNow()
        };
        PrometheusEndpoint? endpoint = await _sources.EndpointOfAsync(query.Context, cancellationToken);
        // With no endpoint, Prometheus is never queried. A read that comes back but is not
        // Answered is treated the same as no read.
        UsageHistoryRead? prometheus = endpoint is null
            ? null
            : await _sources.HistoryOf(query.Context, endpoint)
                .ReadAsync(ask, cancellationToken);
        UsageHistoryRead? answered = prometheus is not null && prometheus.Answered
            ? prometheus
            : null;
        // The sampled read runs even when Prometheus answered, because any series Prometheus lacks
        // falls back to it one by one.
        UsageHistoryRead sampled = await _sampled.ReadAsync(ask, cancellationToken);
        // Reads are indexed by their key's Value with ordinal comparison, so a requested string
        // matches only on exact text. ToDictionary throws if one read holds two series with the
        // same key value.
        Dictionary<string, UsageSeriesRead> prometheusSeries = (answered?.Series
            ?? Array.Empty<UsageSeriesRead>()).ToDictionary(series => series.Key.Value, StringComparer.Ordinal);
        Dictionary<string, UsageSeriesRead> sampledSeries = sampled.Series
            .ToDictionary(series => series.Key.Value, StringComparer.Ordinal);
        // Trace: for ["a", "b"], where Prometheus returned only "a" and sampling only "b", "a" is
        // marked Prometheus and "b" Sampled. A key found in neither gets a view carrying only its
        // key.
        List<UsageSeriesView> series = requested
            .Select(key => prometheusSeries.TryGetValue(key, out UsageSeriesRead? prometheusRead)
                ? ViewOf(key, prometheusRead, UsageSourceKind.Prometheus)
                : sampledSeries.TryGetValue(key, out UsageSeriesRead? sampledRead)
                    ? ViewOf(key, sampledRead, UsageSourceKind.Sampled)
                    : new UsageSeriesView { Key = key })
            .ToList();

        return new UsageHistoryView
        {
            Context = query.Context,
            Window = query.Window,
            Resolution = UsageWindows.ResolutionOf(window),
            Since = series.Min(each => each.Since),
            Series = series,
            Source = answered is null ? UsageSourceKind.Sampled : UsageSourceKind.Prometheus,
            Prometheus = endpoint is null
                ? null
                : UsageHistorySources.ViewOf(endpoint),
            PrometheusUnanswered = endpoint is not null && answered is null
        };
    }

    /// <summary>
    /// Maps the contract window onto the domain window. Any other value, such as an undefined enum
    /// number, throws ArgumentOutOfRangeException.
    /// </summary>
    private static UsageWindow WindowOf(ZenvoMex.Contracts.Metrics.UsageWindow window) => window switch
    {
        ZenvoMex.Contracts.Metrics.UsageWindow.OneHour => UsageWindow.OneHour,
        ZenvoMex.Contracts.Metrics.UsageWindow.SixHours => UsageWindow.SixHours,
        ZenvoMex.Contracts.Metrics.UsageWindow.OneDay => UsageWindow.OneDay,
        ZenvoMex.Contracts.Metrics.UsageWindow.SevenDays => UsageWindow.SevenDays,
        _ => throw new ArgumentOutOfRangeException(nameof(window), window,
            "The window is none of the windows of the history.")
    };

    private static UsageSeriesView ViewOf(string key, UsageSeriesRead read, UsageSourceKind source) => new()
    {
        Key = key,
        Since = read.Since,
        Points = [.. read.Points.Select(ViewOf)],
        Source = source
    };

    private static UsagePointView ViewOf(UsagePoint point) => new()
    {
        At = point.At,
        AverageCpuMillicores = point.AverageCpu.Millicores,
        MaxCpuMillicores = point.MaxCpu.Millicores,
        AverageMemoryBytes = point.AverageMemory.Bytes,
        MaxMemoryBytes = point.MaxMemory.Bytes
    };
}
