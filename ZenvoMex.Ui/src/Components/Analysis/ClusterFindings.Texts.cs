/*
 * Builds the localized texts of the findings card. RuleTexts maps a rule id to its title, why and
 * fix strings. SeenOf turns one finding into a sentence by passing its fields as format arguments
 * to a rule-specific resource key, and it picks a variant key from which optional fields are
 * present. TitleOf is the static way in for callers without an instance. Both lookups use exact,
 * case-sensitive rule ids, so a new rule needs an arm in RuleTexts.Of and in SeenOf, or it falls
 * to their defaults.
 */
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Ui.Components.Metrics;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Analysis;

/// <content>
/// The card's texts: one set per found rule. A rule the UI does not know still gets all three parts, so a
/// rule added in Application before its description lands shows its id and nothing that is not there.
/// </content>
public sealed partial class ClusterFindings
{
    /// <summary>The title of a rule, or its id when the card has no texts for it.</summary>
    public static string TitleOf(IStringLocalizer<ClusterFindings> text, string rule)
    {
        // The localizer is checked before a RuleTexts is built, so a null localizer fails here
        // with ArgumentNullException rather than during a lookup inside the switch.
        ArgumentNullException.ThrowIfNull(text);
        // All three strings are resolved even though only the title is kept; an unknown rule gives
        // back the id itself as its title.
        return TextsOf(text, rule).Title;
    }

    /// <summary>
    /// Gives the sentence that says what the analysis saw for one finding. Each arm reads only the
    /// fields its resource string takes, in the order the placeholders expect. Reordering arguments
    /// here without changing the resource text puts values in the wrong slots.
    /// </summary>
    private LocalizedString SeenOf(FindingView finding)
    {
        // Namespace slash name for a namespaced resource, the name alone otherwise; this is the
        // argument nearly every arm passes.
        var resource = ResourceOf(finding);
        // Missing optional fields are replaced up front, so no format argument is ever null. A
        // container-less finding leaves its container slot blank.
        var container = finding.Container ?? string.Empty;
        // Detail and related fall back to a dash so the sentence still reads with a visible gap.
        // The switch below tests the raw finding.Detail and finding.Related, not these
        // substitutes, when choosing a variant.
        var detail = finding.Detail ?? "—";
        var related = finding.Related ?? "—";
        // A missing count shows as 0; Total is defaulted the same way inline wherever an arm needs
        // it.
        var count = finding.Count ?? 0;
        // Variants are chosen by presence. For example, a pvc-pending finding with Related set to
        // a class name and Detail null uses Findings_PvcPending_Seen. With Detail set it uses
        // SeenMissing, and with Related null it uses SeenNoClass whatever Detail holds. For
        // container-no-requests and requests-below-usage, any Detail other than "cpu" or "memory",
        // including null, gives the Both text. requests-above-usage uses its singular text only
        // when the recommendation's Replicas is exactly 1. An unknown rule yields a
        // LocalizedString whose value is the resource and which is marked as not found.
        return finding.Rule switch
        {
            "pod-crash-loop" => Text["Findings_PodCrashLoop_Seen", container, resource, count],
            "pod-oom-killed" => Text["Findings_PodOomKilled_Seen", container, resource, TimeOf(finding.At)],
            "pod-image-pull" => Text["Findings_PodImagePull_Seen", container, resource, detail],
            "pod-unschedulable" => Text["Findings_PodUnschedulable_Seen", resource, detail],
            "pod-frequent-restarts" => Text["Findings_PodFrequentRestarts_Seen", container, resource, count, TimeOf(finding.At)],
            "workload-unavailable" => finding.Detail is not null
                ? Text["Findings_WorkloadUnavailable_SeenDeadline", resource, count, finding.Total ?? 0]
                : Text["Findings_WorkloadUnavailable_Seen", resource, count, finding.Total ?? 0],
            "node-not-ready" => Text["Findings_NodeNotReady_Seen", resource, detail],
            "node-pressure" => Text["Findings_NodePressure_Seen", resource, detail],
            "node-cordoned" => Text["Findings_NodeCordoned_Seen", resource],
            "service-no-endpoints" => Text["Findings_ServiceNoEndpoints_Seen", resource, detail],
            "ingress-missing-service" => finding.Detail is not null
                ? Text["Findings_IngressMissingService_SeenPort", resource, related, detail]
                : Text["Findings_IngressMissingService_Seen", resource, related],
            "pvc-pending" => finding.Related is null
                ? Text["Findings_PvcPending_SeenNoClass", resource]
                : finding.Detail is not null
                    ? Text["Findings_PvcPending_SeenMissing", resource, related]
                    : Text["Findings_PvcPending_Seen", resource, related],
            "job-failed" => finding.Related is not null
                ? Text["Findings_JobFailed_SeenCronJob", resource, detail, related]
                : Text["Findings_JobFailed_Seen", resource, detail],
            "hpa-at-maximum" => Text["Findings_HpaAtMaximum_Seen", resource, count, finding.Total ?? 0, TimeOf(finding.At)],
            "hpa-metrics-unavailable" => Text["Findings_HpaMetricsUnavailable_Seen", resource, detail],
            "frequent-warning-events" => Text["Findings_FrequentWarningEvents_Seen", resource, finding.Kind, count, detail],
            "container-no-requests" => finding.Detail switch
                {
                    "cpu" => Text["Findings_ContainerNoRequests_SeenCpu", container, resource],
                    "memory" => Text["Findings_ContainerNoRequests_SeenMemory", container, resource],
                    _ => Text["Findings_ContainerNoRequests_SeenBoth", container, resource],
                },
            "container-no-memory-limit" => Text["Findings_ContainerNoMemoryLimit_Seen", container, resource],
            "container-no-readiness" => Text["Findings_ContainerNoReadiness_Seen", container, resource, related],
            "container-no-liveness" => Text["Findings_ContainerNoLiveness_Seen", container, resource],
            "image-mutable-tag" => Text["Findings_ImageMutableTag_Seen", container, resource, detail],
            "workload-single-replica" => Text["Findings_WorkloadSingleReplica_Seen", resource],
            "workload-no-pdb" => Text["Findings_WorkloadNoPdb_Seen", resource, count],
            "pdb-blocks-disruption" => Text["Findings_PdbBlocksDisruption_Seen", resource, detail, TimeOf(finding.At), count, finding.Total ?? 0],
            "replicas-on-one-node" => finding.Detail is not null
                ? Text["Findings_ReplicasOnOneNode_SeenSpread", resource, count, related]
                : Text["Findings_ReplicasOnOneNode_Seen", resource, count, related],
            "requests-above-usage" => finding.Recommendation is { Replicas: 1 }
                ? Text["Findings_RequestsAboveUsage_SeenOne", container, resource, SlackOf(finding.Recommendation)]
                : Text["Findings_RequestsAboveUsage_Seen", container, resource, SlackOf(finding.Recommendation), finding.Recommendation?.Replicas ?? 0],
            "requests-below-usage" => finding.Detail switch
                {
                    "cpu" => Text["Findings_RequestsBelowUsage_SeenCpu", container, resource],
                    "memory" => Text["Findings_RequestsBelowUsage_SeenMemory", container, resource],
                    _ => Text["Findings_RequestsBelowUsage_SeenBoth", container, resource],
                },
            "memory-limit-below-peak" => Text["Findings_MemoryLimitBelowPeak_Seen",
                container, resource, BytesOf(finding.Recommendation?.Current.MemoryLimitBytes), BytesOf(finding.Recommendation?.PeakMemoryBytes)],
            "analysis-rule-failed" => Text["Findings_RuleFailed_Seen", detail],
            _ => new LocalizedString(string.Empty, resource, true),
        };
    }

    /// <summary>The requests a recommendation frees: CPU, memory or both; a dash with no recommendation.</summary>
    private string SlackOf(RecommendationView? recommendation)
    {
        // The amounts formatter wraps the injected usage-units localizer; it is built before the
        // null check, so it exists even when the dash is returned.
        var amounts = new UsageAmounts(Amounts);
        // With no recommendation there is nothing to measure, so the slack slot shows a dash.
        if (recommendation is null) return "—";
        var cpu = recommendation.CpuSlackMillicores;
        var memory = recommendation.MemorySlackBytes;
        // Both parts are named only when CPU and memory slack are each above zero. For example,
        // 250 millicores and 128 MiB give the Both text with both amounts formatted.
        if (cpu > 0 && memory > 0) return Text["Findings_SlackBoth", amounts.Cores(cpu), amounts.Bytes(memory)];
        // Otherwise positive CPU slack wins. Anything else, including zero CPU and zero memory
        // slack, falls to the memory text with whatever memory value is there.
        return cpu > 0
            ? Text["Findings_SlackCpu", amounts.Cores(cpu)]
            : Text["Findings_SlackMemory", amounts.Bytes(memory)];
    }

    /// <summary>An amount of memory in the usage units, or a dash when there is none.</summary>
    private string BytesOf(long? bytes)
        => bytes is { } value ? new UsageAmounts(Amounts).Bytes(value) : "—";

    /// <summary>
    /// A fresh RuleTexts is made for each call and keeps nothing between calls, so each lookup goes
    /// straight to the localizer.
    /// </summary>
    private static (string Title, string Why, string Fix) TextsOf(IStringLocalizer<ClusterFindings> text, string rule)
        => new RuleTexts(text).Of(rule);

    /// <summary>The one place a rule's three parts are listed; a rule not listed shows only its id.</summary>
    private sealed class RuleTexts(IStringLocalizer<ClusterFindings> text)
    {
        /// <summary>
        /// Every key read through this localizer follows the Findings_&lt;Rule&gt;_Title, _Why and
        /// _Fix pattern, except the failed-rule arm, which uses the RuleFailed prefix.
        /// </summary>
        private IStringLocalizer<ClusterFindings> Text { get; } = text;

        /// <summary>
        /// An unlisted rule gets its id as title and empty why and fix strings, so the detail pane
        /// shows the id and no explanation. A rule listed here but missing from SeenOf still gets
        /// its texts while its seen line falls back to the bare resource.
        /// </summary>
        public (string Title, string Why, string Fix) Of(string rule) => rule switch
        {
            "pod-crash-loop" => (Text["Findings_PodCrashLoop_Title"], Text["Findings_PodCrashLoop_Why"], Text["Findings_PodCrashLoop_Fix"]),
            "pod-oom-killed" => (Text["Findings_PodOomKilled_Title"], Text["Findings_PodOomKilled_Why"], Text["Findings_PodOomKilled_Fix"]),
            "pod-image-pull" => (Text["Findings_PodImagePull_Title"], Text["Findings_PodImagePull_Why"], Text["Findings_PodImagePull_Fix"]),
            "pod-unschedulable" => (Text["Findings_PodUnschedulable_Title"], Text["Findings_PodUnschedulable_Why"], Text["Findings_PodUnschedulable_Fix"]),
            "pod-frequent-restarts" => (Text["Findings_PodFrequentRestarts_Title"], Text["Findings_PodFrequentRestarts_Why"], Text["Findings_PodFrequentRestarts_Fix"]),
            "workload-unavailable" => (Text["Findings_WorkloadUnavailable_Title"], Text["Findings_WorkloadUnavailable_Why"], Text["Findings_WorkloadUnavailable_Fix"]),
            "node-not-ready" => (Text["Findings_NodeNotReady_Title"], Text["Findings_NodeNotReady_Why"], Text["Findings_NodeNotReady_Fix"]),
            "node-pressure" => (Text["Findings_NodePressure_Title"], Text["Findings_NodePressure_Why"], Text["Findings_NodePressure_Fix"]),
            "node-cordoned" => (Text["Findings_NodeCordoned_Title"], Text["Findings_NodeCordoned_Why"], Text["Findings_NodeCordoned_Fix"]),
            "service-no-endpoints" => (Text["Findings_ServiceNoEndpoints_Title"], Text["Findings_ServiceNoEndpoints_Why"], Text["Findings_ServiceNoEndpoints_Fix"]),
            "ingress-missing-service" => (Text["Findings_IngressMissingService_Title"], Text["Findings_IngressMissingService_Why"], Text["Findings_IngressMissingService_Fix"]),
            "pvc-pending" => (Text["Findings_PvcPending_Title"], Text["Findings_PvcPending_Why"], Text["Findings_PvcPending_Fix"]),
            "job-failed" => (Text["Findings_JobFailed_Title"], Text["Findings_JobFailed_Why"], Text["Findings_JobFailed_Fix"]),
            "hpa-at-maximum" => (Text["Findings_HpaAtMaximum_Title"], Text["Findings_HpaAtMaximum_Why"], Text["Findings_HpaAtMaximum_Fix"]),
            "hpa-metrics-unavailable" => (Text["Findings_HpaMetricsUnavailable_Title"], Text["Findings_HpaMetricsUnavailable_Why"], Text["Findings_HpaMetricsUnavailable_Fix"]),
            "frequent-warning-events" => (Text["Findings_FrequentWarningEvents_Title"], Text["Findings_FrequentWarningEvents_Why"], Text["Findings_FrequentWarningEvents_Fix"]),
            "container-no-requests" => (Text["Findings_ContainerNoRequests_Title"], Text["Findings_ContainerNoRequests_Why"], Text["Findings_ContainerNoRequests_Fix"]),
            "container-no-memory-limit" => (Text["Findings_ContainerNoMemoryLimit_Title"], Text["Findings_ContainerNoMemoryLimit_Why"], Text["Findings_ContainerNoMemoryLimit_Fix"]),
            "container-no-readiness" => (Text["Findings_ContainerNoReadiness_Title"], Text["Findings_ContainerNoReadiness_Why"], Text["Findings_ContainerNoReadiness_Fix"]),
            "container-no-liveness" => (Text["Findings_ContainerNoLiveness_Title"], Text["Findings_ContainerNoLiveness_Why"], Text["Findings_ContainerNoLiveness_Fix"]),
            "image-mutable-tag" => (Text["Findings_ImageMutableTag_Title"], Text["Findings_ImageMutableTag_Why"], Text["Findings_ImageMutableTag_Fix"]),
            "workload-single-replica" => (Text["Findings_WorkloadSingleReplica_Title"], Text["Findings_WorkloadSingleReplica_Why"], Text["Findings_WorkloadSingleReplica_Fix"]),
            "workload-no-pdb" => (Text["Findings_WorkloadNoPdb_Title"], Text["Findings_WorkloadNoPdb_Why"], Text["Findings_WorkloadNoPdb_Fix"]),
            "pdb-blocks-disruption" => (Text["Findings_PdbBlocksDisruption_Title"], Text["Findings_PdbBlocksDisruption_Why"], Text["Findings_PdbBlocksDisruption_Fix"]),
            "replicas-on-one-node" => (Text["Findings_ReplicasOnOneNode_Title"], Text["Findings_ReplicasOnOneNode_Why"], Text["Findings_ReplicasOnOneNode_Fix"]),
            "requests-above-usage" => (Text["Findings_RequestsAboveUsage_Title"], Text["Findings_RequestsAboveUsage_Why"], Text["Findings_RequestsAboveUsage_Fix"]),
            "requests-below-usage" => (Text["Findings_RequestsBelowUsage_Title"], Text["Findings_RequestsBelowUsage_Why"], Text["Findings_RequestsBelowUsage_Fix"]),
            "memory-limit-below-peak" => (Text["Findings_MemoryLimitBelowPeak_Title"], Text["Findings_MemoryLimitBelowPeak_Why"], Text["Findings_MemoryLimitBelowPeak_Fix"]),
            "analysis-rule-failed" => (Text["Findings_RuleFailed_Title"], Text["Findings_RuleFailed_Why"], Text["Findings_RuleFailed_Fix"]),
            _ => (rule, string.Empty, string.Empty),
        };
    }
}
