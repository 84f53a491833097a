/*
 * Lays out each container of a workload as a CPU and a memory line chart, with guide lines, event
 * marks, missing-resource notices, a current-usage line and the recommendation that applies.
 * HandleAsync indexes three things by name: the previous drawing's containers, the history series,
 * and the recommendations for this workload. It then builds a ContainerKey per container. If that
 * key equals the earlier one, the earlier container drawing is reused whole; otherwise ContainerOf
 * rebuilds it, still reusing the CPU or memory chart alone when its inputs match. The returned
 * drawing stores the query it came from, without its Previous link, so the next call can compare
 * against it.
 */
namespace ZenvoMex.Ui.Components.Metrics;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

// Lays out a workload's per-container charts: a container left untouched between two
// repaints keeps the drawing it was given, the others are laid out anew.
internal sealed class LayWorkloadMetricsHandler : IQueryHandler<LayWorkloadMetrics, WorkloadMetricsDrawing>
{
    // The termination reason whose mark shows the reason alone, without the event's message.
    private const string OutOfMemory = "OOMKilled";

    /// <summary>
    /// Supplies the series, guide, mark, notice and current-usage texts; some keys take format
    /// arguments such as the event message or formatted amounts.
    /// </summary>
    private readonly IStringLocalizer<WorkloadMetrics> text;

    /// <summary>
    /// Handed to UsageAmounts in NowOf to format cores and bytes.
    /// </summary>
    private readonly IStringLocalizer<UsageAmounts> amounts;

    public LayWorkloadMetricsHandler(IStringLocalizer<WorkloadMetrics> text, IStringLocalizer<UsageAmounts> amounts)
    {
        this.text = text;
        this.amounts = amounts;
    }

    // Containers are matched by name and their recommendations by container rather than
    // by index.
    public Task<WorkloadMetricsDrawing> HandleAsync(LayWorkloadMetrics query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var previous = query.Previous;
        // The stored query has its own Previous already cleared, so this reaches back one drawing
        // at most.
        var previousQuery = previous?.Of;

        // A drawing against the same timeline: its event marks can be carried over.
        var drawn = previousQuery is not null && ReferenceEquals(previousQuery.Timeline, query.Timeline);

        var to = query.To;
        // The window ends at To and reaches back by the window's span. From and To both enter
        // every ContainerKey, so a moved To alone rebuilds every chart.
        var from = to - ClusterOverview.SpanOf(query.Window);

        // Ordinal comparison: names differing only in case are separate containers.
        var earlier = new Dictionary<string, ContainerMetricsDrawing>(StringComparer.Ordinal);

        foreach (var container in previous?.Containers ?? [])
        {
            // Indexer assignment: if two earlier containers share a name, the later one is kept.
            earlier[container.Container.Name] = container;
        }

        var history = new Dictionary<string, IReadOnlyList<UsagePointView>>(StringComparer.Ordinal);

        // The recorded buckets arrive under stable keys, so the points the containers'
        // series span can be joined rather than matched pairwise.
        foreach (var series in query.History?.Series ?? [])
        {
            // TryAdd keeps the first series for a repeated key and ignores the rest without
            // throwing.
            history.TryAdd(series.Key, series.Points);
        }

        var recommended = new Dictionary<string, RecommendationView>(StringComparer.Ordinal);

        // One recommendation is an assertion about one workload; only those for this
        // workload apply.
        foreach (var recommendation in query.Recommendations?.Recommendations ?? [])
        {
            if (recommendation.Kind == query.Workload.Kind
                && recommendation.Namespace == query.Workload.Namespace
                && recommendation.Name == query.Workload.Name)
            {
                // If several recommendations name the same container, the first one is kept.
                recommended.TryAdd(recommendation.Container, recommendation);
            }
        }

        var containers = new List<ContainerMetricsDrawing>();
        var applicable = new List<RecommendationView>();

        foreach (var container in query.Metrics?.Containers ?? [])
        {
            var known = earlier.GetValueOrDefault(container.Name);
            // Reusing the earlier Marks list itself, not an equal copy, matters because
            // ContainerOf compares Marks with ==. That is reference equality for an interface
            // type, so a freshly built list would defeat chart reuse even with identical entries.
            // Marks are rebuilt when there is no earlier container, when the timeline object
            // changed, or when events were toggled.
            var marks = known is not null && drawn && previousQuery!.ShowsEvents == query.ShowsEvents
                ? known.Marks
                : MarksOf(query, container);
            var recommendation = recommended.GetValueOrDefault(container.Name);

            // Hidden entries use the same name/suffix form as the series keys SeriesOf builds; for
            // example, a container "api" has its peak CPU series hidden under "api/cpu-peak".
            var key = new ContainerKey(container, history.GetValueOrDefault(container.SeriesKey), marks, from, to,
                query.Hidden.Contains(container.Name + "/cpu-used"),
                query.Hidden.Contains(container.Name + "/cpu-peak"),
                query.Hidden.Contains(container.Name + "/memory-used"),
                query.Hidden.Contains(container.Name + "/memory-peak"),
                recommendation);

            // Record-struct equality compares all ten fields; only when every one matches is the
            // earlier drawing returned as it was.
            var drawing = known is not null && known.Of is ContainerKey earlierKey && earlierKey == key ? known : ContainerOf(key, known);

            containers.Add(drawing);

            if (drawing.Applies)
            {
                // Applies is set only when the key's recommendation is non-null, and a reused
                // drawing's key equals this one, so recommendation is non-null here.
                applicable.Add(recommendation!);
            }
        }

        var workloadDrawing = new WorkloadMetricsDrawing
        {
            Window = query.Window,
            ShowsEvents = query.ShowsEvents,
            Metrics = query.Metrics,
            History = query.History,
            Recommendations = query.Recommendations,
            Sources = query.Sources,
            Containers = containers,
        };

        // Hands back the previous list instance when the applicable recommendations match in
        // content and order; any difference, a reordering included, yields the new list.
        workloadDrawing = workloadDrawing with { Applicable = previous is not null && previous.Applicable.SequenceEqual(applicable) ? previous.Applicable : applicable };
        // The entry index is rebuilt only when the timeline object differs from the one the
        // previous drawing was built against.
        workloadDrawing = workloadDrawing with { Marked = previous is not null && drawn ? previous.Marked : MarkedOf(query.Timeline) };

        // The query remembered is the painting's own and with nothing behind it: a chain
        // built out of successive repaints would keep every drawing the page ever showed
        // alive – and each drawing its own container keys are built upon – for however
        // long the page is kept open, when the next repaint needs only the last.
        workloadDrawing = workloadDrawing with { Of = query with { Previous = null } };

        return Task.FromResult(workloadDrawing);
    }

    // The layout of the given container; the charts the previous layout was built on are
    // carried over where what brought them about has not changed.
    private ContainerMetricsDrawing ContainerOf(ContainerKey key, ContainerMetricsDrawing? known)
    {
        var container = key.Container;
        var recommended = key.Recommendation;
        var values = recommended?.Recommended;

        // Null when there is no earlier drawing or its Of is not a ContainerKey; in that case both
        // charts are built fresh.
        var earlier = known?.Of as ContainerKey?;

        // Points and Marks are interface-typed, so == compares references: new history points,
        // even with equal values, force both charts to be rebuilt. DateTimeOffset == compares
        // instants.
        var memoized = earlier is { } was
            && was.Points == key.Points
            && was.Marks == key.Marks
            && was.From == key.From
            && was.To == key.To
            && was.Container.Name == container.Name;

        // The resources are compared by what drives the layout rather than whole: a workload
        // resynced renews its resource version, while everything the layout reads stays as it
        // was – and it is those that the layout is reused for.
        var cpu = memoized
            && earlier!.Value.CpuUsedHidden == key.CpuUsedHidden
            && earlier.Value.CpuPeakHidden == key.CpuPeakHidden
            && earlier.Value.Container.CpuRequestMillicores == container.CpuRequestMillicores
            && earlier.Value.Container.CpuLimitMillicores == container.CpuLimitMillicores
            && earlier.Value.Recommendation?.Recommended?.CpuRequestMillicores == values?.CpuRequestMillicores;

        // Mirrors the CPU check but also compares the recommended limit, since only memory gets a
        // recommended-limit guide. Example: toggling only memory-peak changes the key, yet cpu
        // stays true, so the CPU chart is reused while memory is redrawn.
        var memory = memoized
            && earlier!.Value.MemoryUsedHidden == key.MemoryUsedHidden
            && earlier.Value.MemoryPeakHidden == key.MemoryPeakHidden
            && earlier.Value.Container.MemoryRequestBytes == container.MemoryRequestBytes
            && earlier.Value.Container.MemoryLimitBytes == container.MemoryLimitBytes
            && earlier.Value.Recommendation?.Recommended?.MemoryRequestBytes == values?.MemoryRequestBytes
            && earlier.Value.Recommendation?.Recommended?.MemoryLimitBytes == values?.MemoryLimitBytes;

        // Now, the missing-resource notices and Applies are recomputed on every call regardless of
        // chart reuse; the notices are produced only for containers marked Declared.
        return new ContainerMetricsDrawing
        {
            Container = container,
            Cpu = cpu
                ? known!.Cpu
                : LineChartDrawing.Of(
                    SeriesOf(container.Name, key.Points, "cpu-used", "cpu-peak",
                        key.CpuUsedHidden, key.CpuPeakHidden,
                        point => point.AverageCpuMillicores, point => point.MaxCpuMillicores),
                    key.From, key.To,
                    GuidesOf(container.CpuRequestMillicores, container.CpuLimitMillicores,
                        values?.CpuRequestMillicores, null),
                    key.Marks, ChartValueFormat.Millicores),
            Memory = memory
                ? known!.Memory
                : LineChartDrawing.Of(
                    SeriesOf(container.Name, key.Points, "memory-used", "memory-peak",
                        key.MemoryUsedHidden, key.MemoryPeakHidden,
                        point => point.AverageMemoryBytes, point => point.MaxMemoryBytes),
                    key.From, key.To,
                    GuidesOf(container.MemoryRequestBytes, container.MemoryLimitBytes,
                        values?.MemoryRequestBytes, values?.MemoryLimitBytes),
                    key.Marks, ChartValueFormat.Bytes),
            Now = NowOf(container),
            MissingCpu = container.Declared ? MissingCpuOf(container) : null,
            MissingMemory = container.Declared ? MissingMemoryOf(container) : null,
            Recommendation = recommended,
            Applies = recommended is not null && RecommendationTable.Applies(recommended),
            Marks = key.Marks,
            Of = key,
        };
    }

    private IReadOnlyList<ChartSeries> SeriesOf(string container, IReadOnlyList<UsagePointView>? points,
        string used, string peak, bool usedHidden, bool peakHidden,
        Func<UsagePointView, long> average, Func<UsagePointView, long> max)
    {
        // A null points list still yields both series, each with an empty point array.
        var count = points?.Count ?? 0;
        var usages = new ChartPoint[count];
        var peaks = new ChartPoint[count];
        var index = 0;

        foreach (var point in points ?? [])
        {
            usages[index] = new() { At = point.At, Value = average(point) };
            peaks[index] = new() { At = point.At, Value = max(point) };
            index++;
        }

        // Keys follow the name/suffix form that HandleAsync looks up in Hidden; the peak series is
        // drawn dashed.
        return
        [
            new ChartSeries { Key = $"{container}/{used}", Name = text["WorkloadMetrics_AverageSeries"], Points = usages, Hidden = usedHidden },
            new ChartSeries { Key = $"{container}/{peak}", Name = text["WorkloadMetrics_PeakSeries"], Points = peaks, Hidden = peakHidden, Dashed = true },
        ];
    }

    /// <summary>
    /// Guides are added in this order: request, limit, recommended request, recommended limit, with
    /// nulls skipped. CPU passes null for the recommended limit, so a CPU chart gets at most three
    /// guides.
    /// </summary>
    private List<ChartGuide> GuidesOf(long? request, long? limit, long? recommendedRequest, long? recommendedLimit)
    {
        var guides = new List<ChartGuide>(4);

        if (request is { } requestValue)
        {
            guides.Add(new() { Name = text["WorkloadMetrics_RequestGuide"], Value = requestValue });
        }

        if (limit is { } limitValue)
        {
            guides.Add(new() { Name = text["WorkloadMetrics_LimitGuide"], Value = limitValue });
        }

        if (recommendedRequest is { } recommendedRequestValue)
        {
            guides.Add(new() { Name = text["WorkloadMetrics_RecommendedRequestGuide"], Value = recommendedRequestValue });
        }

        if (recommendedLimit is { } recommendedLimitValue)
        {
            guides.Add(new() { Name = text["WorkloadMetrics_RecommendedLimitGuide"], Value = recommendedLimitValue });
        }

        return guides;
    }

    // The timeline's entries that concern the given container, as chart marks.
    private IReadOnlyList<ChartMark> MarksOf(LayWorkloadMetrics query, ContainerMetricsView container)
    {
        // With events off or no timeline, the container gets an empty mark list.
        if (query is not { ShowsEvents: true } || query.Timeline is not { } timeline)
        {
            return [];
        }

        var marks = new List<ChartMark>();

        // Entries without a container apply to every container; kinds that MarkOf does not map
        // come back null and are dropped by OfType.
        marks.AddRange(timeline.Entries
            .Where(entry => entry.Container is null || entry.Container == container.Name)
            .Select(MarkOf)
            .OfType<ChartMark>());

        return marks;
    }

    /// <summary>
    /// Maps an entry kind to a tone and a localized label placed at the entry's start. A terminated
    /// container is negative only at Error severity. Its label is the bare reason when the reason
    /// is the out-of-memory one or the message is empty, and reason with message otherwise. A
    /// restart's label takes no arguments.
    /// </summary>
    private ChartMark? MarkOf(TimelineEntryView entry)
    {
        (StatusTone Tone, string Label)? mark = entry.Kind switch
        {
            TimelineEntryKind.RolloutStarted => (StatusTone.Info, text["WorkloadMetrics_Mark_RolloutStarted", entry.Message]),
            TimelineEntryKind.RolloutCompleted => (StatusTone.Info, text["WorkloadMetrics_Mark_RolloutCompleted", entry.Message]),
            TimelineEntryKind.ContainerTerminated => (entry.Severity is TimelineSeverity.Error ? StatusTone.Negative : StatusTone.Neutral, entry.Reason is OutOfMemory || entry.Message.Length is 0 ? entry.Reason : text["WorkloadMetrics_Mark_Terminated", entry.Reason, entry.Message]),
            TimelineEntryKind.ContainerRestarted => (StatusTone.Warning, text["WorkloadMetrics_Mark_Restarted"]),
            TimelineEntryKind.Scaled => (StatusTone.Neutral, text["WorkloadMetrics_Mark_Scaled", entry.Message]),
            _ => null,
        };

        return mark is { } spoken
             ? new() { Key = entry.Key, At = entry.Start, Label = spoken.Label, Tone = spoken.Tone }
             : null;
    }

    /// <summary>
    /// Indexes the timeline's entries by key, keeping the first entry for a repeated key; a null
    /// timeline gives an empty index.
    /// </summary>
    private static Dictionary<string, TimelineEntryView> MarkedOf(TimelineView? timeline)
    {
        var entries = new Dictionary<string, TimelineEntryView>(StringComparer.Ordinal);

        foreach (var entry in timeline?.Entries ?? [])
        {
            entries.TryAdd(entry.Key, entry);
        }

        return entries;
    }

    private DrawnMessage? MissingCpuOf(ContainerMetricsView container)
    {
        // Neither value set gives the combined notice, a missing request or a missing limit alone
        // gives its own notice, and both present give null.
        return container.CpuRequestMillicores is null ? container.CpuLimitMillicores is null
                ? Said(text["WorkloadMetrics_NoCpuRequestNorLimit"])
                : Said(text["WorkloadMetrics_NoCpuRequest"])
            : container.CpuLimitMillicores is null
                ? Said(text["WorkloadMetrics_NoCpuLimit"])
                : null;
    }

    private DrawnMessage? MissingMemoryOf(ContainerMetricsView container)
    {
        // The same four cases as for CPU, read from the memory request and limit.
        return container.MemoryRequestBytes is null ? container.MemoryLimitBytes is null
                ? Said(text["WorkloadMetrics_NoMemoryRequestNorLimit"])
                : Said(text["WorkloadMetrics_NoMemoryRequest"])
            : container.MemoryLimitBytes is null
                ? Said(text["WorkloadMetrics_NoMemoryLimit"])
                : null;
    }

    private static DrawnMessage Said(Microsoft.Extensions.Localization.LocalizedString said)
    {
        // Keeps the resource key alongside the localized text.
        return new(said.Name, said.Value);
    }

    private string? NowOf(ContainerMetricsView container)
    {
        // All four current values must be present; if any is missing, the summary is left out
        // rather than shown in part.
        if (container is not { AverageCpuMillicores: { } cores, MaxCpuMillicores: { } peakCores, AverageMemoryBytes: { } memory, MaxMemoryBytes: { } peakMemory })
        {
            return null;
        }

        var localized = new UsageAmounts(amounts);

        // The arguments go in this order: average cores, peak cores, average memory, peak memory.
        return text["WorkloadMetrics_Now", localized.Cores(cores), localized.Cores(peakCores), localized.Bytes(memory), localized.Bytes(peakMemory)];
    }

    // The part of the query that determines a container's layout.
    private readonly record struct ContainerKey(
        ContainerMetricsView Container,
        IReadOnlyList<UsagePointView>? Points,
        IReadOnlyList<ChartMark> Marks,
        DateTimeOffset From,
        DateTimeOffset To,
        bool CpuUsedHidden,
        bool CpuPeakHidden,
        bool MemoryUsedHidden,
        bool MemoryPeakHidden,
        RecommendationView? Recommendation);
}
