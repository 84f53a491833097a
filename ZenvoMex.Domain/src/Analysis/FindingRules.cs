using System;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// The built-in rules, each carrying its Kubernetes documentation, so that a recommended fix always cites
/// where it comes from.
/// </summary>
public static class FindingRules
{
    /// <summary>
    /// Every rule is built through this factory except the failure rule, so each one gets a parsed
    /// documentation link and defaults to the Failure category unless it passes Reliability or
    /// Recommendation explicitly. The link is parsed with new Uri, so a malformed or relative
    /// address here throws while the class initializes. That makes the first touch of any rule
    /// fail, not only the one with the bad link. Ids are compared ordinally by suppressions, so
    /// renaming an id silently orphans every stored acknowledgement of it. Severity and category
    /// are fixed here per rule; changing one changes how every existing finding of that rule is
    /// ranked and grouped. The analysis-rule-failed rule below bypasses this factory and carries no
    /// documentation link, so code reading Documentation must allow for it being unset on that
    /// rule.
    /// </summary>
    private static FindingRule Of(string id, FindingSeverity severity, string documentation,
        FindingCategory category = FindingCategory.Failure) => new()
    {
        Id = id, Severity = severity, Category = category, Documentation = new Uri(documentation),
    };

    /// <summary>A pod that keeps being restarted.</summary>
    public static FindingRule PodCrashLoop { get; } = Of(
        "pod-crash-loop",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/concepts/workloads/pods/pod-lifecycle/#container-restarts");

    /// <summary>A container terminated because it exceeded its memory limit.</summary>
    public static FindingRule PodOomKilled { get; } = Of(
        "pod-oom-killed",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/tasks/configure-pod-container/assign-memory-resource/#exceed-a-container-s-memory-limit");

    /// <summary>A container that cannot pull its image.</summary>
    public static FindingRule PodImagePull { get; } = Of(
        "pod-image-pull",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/concepts/containers/images/#imagepullbackoff");

    /// <summary>A pod the scheduler cannot place.</summary>
    public static FindingRule PodUnschedulable { get; } = Of(
        "pod-unschedulable",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/tasks/debug/debug-application/debug-pods/#my-pod-stays-pending");

    /// <summary>A pod restarting recently with no terminal reason to show for it.</summary>
    public static FindingRule PodFrequentRestarts { get; } = Of(
        "pod-frequent-restarts",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/workloads/pods/pod-lifecycle/#restart-policy");

    /// <summary>A Deployment or StatefulSet with no replicas ready.</summary>
    public static FindingRule WorkloadUnavailable { get; } = Of(
        "workload-unavailable",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/concepts/workloads/controllers/deployment/#failed-deployment");

    /// <summary>A node the control plane cannot use.</summary>
    public static FindingRule NodeNotReady { get; } = Of(
        "node-not-ready",
        FindingSeverity.Error,
        "https://kubernetes.io/docs/reference/node/node-status/#condition");

    /// <summary>A node under memory, disk, or PID pressure.</summary>
    public static FindingRule NodePressure { get; } = Of(
        "node-pressure",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/scheduling-eviction/node-pressure-eviction/");

    /// <summary>A node taken out of scheduling on purpose.</summary>
    public static FindingRule NodeCordoned { get; } = Of(
        "node-cordoned",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/concepts/architecture/nodes/#manual-node-administration");

    /// <summary>A Service with a selector and no endpoints behind it.</summary>
    public static FindingRule ServiceNoEndpoints { get; } = Of(
        "service-no-endpoints",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/tasks/debug/debug-application/debug-service/#does-the-service-have-any-endpoints");

    /// <summary>An Ingress backend that is not a Service in the Ingress's namespace.</summary>
    public static FindingRule IngressMissingService { get; } = Of(
        "ingress-missing-service",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/services-networking/ingress/#the-ingress-resource");

    /// <summary>A PersistentVolumeClaim that never bound.</summary>
    public static FindingRule PvcPending { get; } = Of(
        "pvc-pending",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/storage/persistent-volumes/#binding");

    /// <summary>A Job that stopped short of its completions.</summary>
    public static FindingRule JobFailed { get; } = Of(
        "job-failed",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/workloads/controllers/job/#handling-pod-and-container-failures");

    /// <summary>An autoscaler pinned at its ceiling.</summary>
    public static FindingRule HpaAtMaximum { get; } = Of(
        "hpa-at-maximum",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/tasks/run-application/horizontal-pod-autoscale/#autoscaling-on-multiple-metrics");

    /// <summary>An autoscaler that cannot read the metrics it scales on.</summary>
    public static FindingRule HpaMetricsUnavailable { get; } = Of(
        "hpa-metrics-unavailable",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/tasks/run-application/horizontal-pod-autoscale/#support-for-resource-metrics");

    /// <summary>Warning events happening often enough to be worth a mention.</summary>
    public static FindingRule FrequentWarningEvents { get; } = Of(
        "frequent-warning-events",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/reference/kubernetes-api/cluster-resources/event-v1/");

    /// <summary>A container with no resource requests.</summary>
    public static FindingRule ContainerNoRequests { get; } = Of(
        "container-no-requests",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/configuration/manage-resources-containers/#requests-and-limits",
        FindingCategory.Reliability);

    /// <summary>A container with no memory limit.</summary>
    public static FindingRule ContainerNoMemoryLimit { get; } = Of(
        "container-no-memory-limit",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/tasks/configure-pod-container/assign-memory-resource/#if-you-do-not-specify-a-memory-limit",
        FindingCategory.Reliability);

    /// <summary>A container with no readiness probe.</summary>
    public static FindingRule ContainerNoReadiness { get; } = Of(
        "container-no-readiness",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/tasks/configure-pod-container/configure-liveness-readiness-startup-probes/#define-readiness-probes",
        FindingCategory.Reliability);

    /// <summary>A container with no liveness probe.</summary>
    public static FindingRule ContainerNoLiveness { get; } = Of(
        "container-no-liveness",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/tasks/configure-pod-container/configure-liveness-readiness-startup-probes/#define-a-liveness-command",
        FindingCategory.Reliability);

    /// <summary>An image referenced by a mutable tag.</summary>
    public static FindingRule ImageMutableTag { get; } = Of(
        "image-mutable-tag",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/containers/images/#updating-images",
        FindingCategory.Reliability);

    /// <summary>A workload running a single replica.</summary>
    public static FindingRule WorkloadSingleReplica { get; } = Of(
        "workload-single-replica",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/workloads/pods/disruptions/#dealing-with-disruptions",
        FindingCategory.Reliability);

    /// <summary>A multi-replica workload with no PodDisruptionBudget.</summary>
    public static FindingRule WorkloadNoPdb { get; } = Of(
        "workload-no-pdb",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/tasks/run-application/configure-pdb/",
        FindingCategory.Reliability);

    /// <summary>A budget that allows no disruption at all.</summary>
    public static FindingRule PdbBlocksDisruption { get; } = Of(
        "pdb-blocks-disruption",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/workloads/pods/disruptions/#pod-disruption-budgets",
        FindingCategory.Reliability);

    /// <summary>All a workload's replicas on one node.</summary>
    public static FindingRule ReplicasOnOneNode { get; } = Of(
        "replicas-on-one-node",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/scheduling-eviction/topology-spread-constraints/",
        FindingCategory.Reliability);

    /// <summary>Requests set above what the container is observed using.</summary>
    public static FindingRule RequestsAboveUsage { get; } = Of(
        "requests-above-usage",
        FindingSeverity.Information,
        "https://kubernetes.io/docs/concepts/configuration/manage-resources-containers/#how-pods-with-resource-requests-are-scheduled",
        FindingCategory.Recommendation);

    /// <summary>Requests set below what the container is observed using.</summary>
    public static FindingRule RequestsBelowUsage { get; } = Of(
        "requests-below-usage",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/concepts/scheduling-eviction/node-pressure-eviction/#pod-selection-for-kubelet-eviction",
        FindingCategory.Recommendation);

    /// <summary>A memory limit below the container's observed peak usage.</summary>
    public static FindingRule MemoryLimitBelowPeak { get; } = Of(
        "memory-limit-below-peak",
        FindingSeverity.Warning,
        "https://kubernetes.io/docs/tasks/configure-pod-container/assign-memory-resource/#exceed-a-container-s-memory-limit",
        FindingCategory.Recommendation);

    /// <summary>An analysis rule that failed to run.</summary>
    public static FindingRule AnalysisRuleFailed { get; } = new()
    {
        Id = "analysis-rule-failed",
        Severity = FindingSeverity.Information,
        Category = FindingCategory.Failure,
    };
}
