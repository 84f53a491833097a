using System;
using System.Collections.Generic;
using System.Linq;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Analysis.Rules;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Recommendations;

/// <summary>
/// How a recommendation is derived from observed usage.
/// </summary>
public static class RightsizingPolicy
{
    /// <summary>
    /// The span of history a recommendation is computed from, endpoints included: a
    /// week, long enough to cover the load cycles of a service that runs all week but
    /// sleeps at night, short enough that a change in how it is used still shows.
    /// </summary>
    public static readonly TimeSpan Window = TimeSpan.FromDays(7);

    /// <summary>
    /// The coverage below which the history is too short and a recommendation would
    /// be a guess.
    /// </summary>
    public static readonly TimeSpan LeastCoverage = TimeSpan.FromHours(24);

    /// <summary>
    /// All but the busiest slice of the window is ignored: a single spike must not
    /// claim the reservation the rest of the week needs nothing near.
    /// </summary>
    public const int Percentile = 95;

    /// <summary>
    /// The headroom kept above the observed usage, the room a replica that handles more
    /// than its fair share still fits into.
    /// </summary>
    private static readonly decimal RequestMargin = 1.15m;

    /// <summary>
    /// Kept above the peak rather than near it: the limit is a cap, and a container
    /// running at its peak is one burst away from being killed.
    /// </summary>
    private static readonly decimal LimitMargin = 1.3m;

    /// <summary>
    /// The part of the recommended value a difference must exceed to count as
    /// significant.
    /// </summary>
    private static readonly decimal LeastPart = 0.3m;

    /// <summary>
    /// The step, in millicores, a CPU request is rounded up to, so that metrics jitter
    /// does not rewrite every manifest on every run.
    /// </summary>
    private const long CpuStep = 10;

    /// <summary>
    /// 50 millicores: the least CPU difference that counts as significant.
    /// </summary>
    private const long LeastCpuDifference = 50;

    /// <summary>
    /// 16Mi: the step a memory value is rounded up to, the same easing as the CPU's.
    /// </summary>
    private const long MemoryStep = 16 * 1024 * 1024;

    /// <summary>
    /// Never below 32Mi: below that the runtime's own baseline alone claims the
    /// request, and a reservation the container cannot fit into is worth nothing.
    /// </summary>
    private const long LeastMemory = 32 * 1024 * 1024;

    /// <summary>
    /// 64Mi: the least memory difference that counts as significant.
    /// </summary>
    private const long LeastMemoryDifference = 64 * 1024 * 1024;

    /// <summary>Kinds that run containers: Deployment, StatefulSet, DaemonSet.</summary>
    private static readonly IReadOnlySet<string> TheKinds = new HashSet<string>(
        ["Deployment", "StatefulSet", "DaemonSet"], StringComparer.Ordinal);

    /// <summary>
    /// The recommendation for one container from its usage history.
    /// </summary>
    public static ContainerRecommendation Recommend(ContainerHistory history, ContainerResources current, int replicas, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(history);
        ArgumentNullException.ThrowIfNull(current);

        // The window is closed at both ends, so a point exactly a week old still counts.
        var start = now - Window;
        var window = history.Points.Where(point => point.At >= start && point.At <= now).ToList();
        // Coverage runs from the later of the history's start and the window's start; with no
        // points in the window it is zero, however long the history claims to be.
        var coverage = window.Count is 0 ? TimeSpan.Zero : now - (history.Since > start ? history.Since : start);
        var recommendation = new ContainerRecommendation
        {
            Workload = history.Workload,
            Container = history.Container,
            Outcome = RecommendationOutcome.InsufficientHistory,
            Coverage = coverage < TimeSpan.Zero ? TimeSpan.Zero : coverage,
            Replicas = replicas,
            Current = current,
            Prometheus = history.Prometheus
        };

        // With fewer than 24 hours behind it the recommendation keeps no values and stays
        // InsufficientHistory.
        if (window.Count is 0 || coverage < LeastCoverage)
        {
            return recommendation;
        }

        var cpu = window.Select(point => point.AverageCpu.Millicores).Order().ToList();
        // Nearest-rank percentile: with 200 points, ceil(0.95 × 200) − 1 = 189, the 190th smallest
        // value. The list is never empty here, so the index is at least zero.
        var index = (int)Math.Ceiling(Percentile / 100m * cpu.Count) - 1;

        // Memory is what the busiest moment cost, CPU only what the request has to
        // cover: a request is bought for the container running, not only as its busiest.
        var peak = window.Max(point => point.MaxMemory);

        // A peak of 300Mi times 1.15 is 345Mi, rounded up to 352Mi.
        var memoryRequest = Math.Max(LeastMemory, RoundedUp(peak.Bytes * RequestMargin, MemoryStep));

        return recommendation with
        {
            Outcome = RecommendationOutcome.Recommended,
            CpuRequest = Cpu.FromMillicores(Math.Max(CpuStep, RoundedUp(cpu[index] * RequestMargin, CpuStep))),
            MemoryRequest = Memory.FromBytes(memoryRequest),
            MemoryLimit = Memory.FromBytes(Math.Max(memoryRequest, RoundedUp(peak.Bytes * LimitMargin, MemoryStep))),
            PeakMemory = peak
        };
    }

    /// <summary>
    /// The recommendation for each container of an inspected cluster, drawn against its
    /// history: containers of the workload kinds that run them.
    /// </summary>
    public static IReadOnlyList<ContainerRecommendation> RecommendationsOf(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Duplicate histories for one container collapse to the first; the key matches on kind,
        // namespace, name and container, all compared exactly.
        var histories = inspection.Histories.GroupBy(history => (history.Workload.Kind, history.Workload.Namespace, history.Workload.Name, history.Container))
            .ToDictionary(same => same.Key, same => same.First());

        var recommendations = new List<ContainerRecommendation>();

        recommendations.AddRange(ContainersOf(inspection).Select(each =>
        {
            var (workload, container) = each;

            // A container with no history gets an empty one starting now, so it always comes back
            // as InsufficientHistory rather than being dropped.
            var history = histories.GetValueOrDefault((workload.Kind, workload.Namespace, workload.Name, container.Name))
                ?? new ContainerHistory { Workload = ReferenceOf(workload), Container = container.Name, Since = now, Points = [] };

            // The workload's desired replica count, not how many are running, scales the slack.
            return Recommend(history, container.Resources, workload.Desired, now);
        }));

        return recommendations.AsReadOnly();
    }

    public static IEnumerable<(WorkloadInspection Workload, TemplateContainerInspection Container)> ContainersOf(ClusterInspection inspection)
    {
        ArgumentNullException.ThrowIfNull(inspection);
        // Only Deployments, StatefulSets and DaemonSets are kept; other kinds get no
        // recommendation.
        return WorkloadFindings.ContainersOf(inspection).Where(pair => TheKinds.Contains(pair.Workload.Kind));
    }

    /// <summary>
    /// The workload's reference, for a container with no recorded history.
    /// </summary>
    public static WorkloadReference ReferenceOf(WorkloadInspection workload)
    {
        ArgumentNullException.ThrowIfNull(workload);
        return new WorkloadReference { Kind = workload.Kind, Namespace = workload.Namespace, Name = workload.Name };
    }

    /// <summary>
    /// <b>True when moving from the current value to the recommended one amounts to
    /// something that matters</b>; without this the advice screen would flag every
    /// container whose recommendation differs by so much as a few millicores.
    /// </summary>
    public static bool IsSignificant(Cpu current, Cpu recommended)
    {
        return IsSignificant(current.Millicores, recommended.Millicores, LeastCpuDifference);
    }

    public static bool IsSignificant(Memory current, Memory recommended)
    {
        return IsSignificant(current.Bytes, recommended.Bytes, LeastMemoryDifference);
    }

    /// <summary>
    /// Rounds towards positive infinity, so a value already on a step stays put: 345Mi becomes
    /// 352Mi, and 352Mi stays 352Mi.
    /// </summary>
    private static long RoundedUp(decimal amount, long step)
    {
        return (long)Math.Ceiling(amount / step) * step;
    }

    private static bool IsSignificant(long current, long recommended, long least)
    {
        var difference = Math.Abs(current - recommended);
        // Both bars must be cleared: from 100m to 200m the difference of 100 exceeds 50 and 30% of
        // 200, which is 60, so it is significant; from 1000m to 1060m it is not.
        return difference > least && difference > LeastPart * recommended;
    }
}
