/*
 * Turns rightsizing recommendations for an inspection into findings. Only recommendations with the
 * Recommended outcome produce findings. A single recommendation can yield up to three: requests
 * above usage, requests below usage, and a memory limit below peak.
 */
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Recommendations;

namespace ZenvoMex.Application.Recommendations;

public sealed class RightsizingRule : IAnalysisRule
{
    public const string Cpu = "cpu";
    public const string Memory = "memory";
    public const string CpuAndMemory = "cpu,memory";

    public FindingRule Rule => FindingRules.RequestsAboveUsage;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Maps each (kind, namespace, name) to the first matching workload so that each
        // recommendation can find its full workload for the finding resource; duplicates collapse
        // instead of throwing.
        var workloads = RightsizingPolicy.ContainersOf(inspection)
            .Select(each => each.Workload)
            .GroupBy(workload => (workload.Kind, workload.Namespace, workload.Name))
            .ToDictionary(same => same.Key, same => same.First());

        foreach (var recommendation in RightsizingPolicy.RecommendationsOf(inspection, now))
        {
            if (recommendation.Outcome != RecommendationOutcome.Recommended)
            {
                continue;
            }

            var workload = recommendation.Workload;
            var finding = new Finding
            {
                Rule = Rule,
                Resource = FindingResource.OfWorkload(workloads[(workload.Kind, workload.Namespace, workload.Name)]),
                Container = recommendation.Container,
                Recommendation = recommendation
            };

            // The base finding carries this rule, and the other two cases replace Rule through
            // with. Only the above and below cases set Detail.
            if (recommendation.RequestsAbove)
            {
                yield return finding with { Detail = Which(recommendation.CpuRequestAbove, recommendation.MemoryRequestAbove) };
            }

            if (recommendation.RequestsBelow)
            {
                yield return finding with { Rule = FindingRules.RequestsBelowUsage, Detail = Which(recommendation.CpuRequestBelow, recommendation.MemoryRequestBelow) };
            }

            if (recommendation.MemoryLimitBelow)
            {
                yield return finding with { Rule = FindingRules.MemoryLimitBelowPeak };
            }
        }
    }

    /// <summary>
    /// Names the resources that were flagged. For example, cpu true and memory false gives "cpu",
    /// while both false falls through to "memory".
    /// </summary>
    private static string Which(bool cpu, bool memory) => (cpu, memory) switch
    {
        (true, true) => CpuAndMemory,
        (true, false) => Cpu,
        _ => Memory
    };
}
