namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// System namespaces run a different set of expectations and are silenced as one rule
/// in the CLI; desktop rules leave them alone.
/// </summary>
internal static class WorkloadFindings
{
    /// <summary>
    /// Exact, case-sensitive names; any other namespace is analysed.
    /// </summary>
    private static readonly IReadOnlySet<string> TheSystem = new HashSet<string>(["kube-system", "kube-public", "kube-node-lease"], StringComparer.Ordinal);

    public static bool IsAnalysed(string @namespace) => !TheSystem.Contains(@namespace);

    public static IEnumerable<WorkloadInspection> AnalysedOf(ClusterInspection inspection)
        => inspection.Workloads.Where(workload => IsAnalysed(workload.Namespace));

    /// <summary>
    /// A Job or DaemonSet has no expectation of two copies: one per node by design, or
    /// run-to-completion, where 0/1 is not a fault.
    /// </summary>
    public static bool IsReplicated(WorkloadInspection workload) => workload.Kind is "Deployment" or "StatefulSet";

    /// <summary>
    /// Pairs each analysed workload with every container in its template, so a workload with three
    /// containers yields three pairs and one without containers yields none.
    /// </summary>
    public static IEnumerable<(WorkloadInspection Workload, TemplateContainerInspection Container)> ContainersOf(ClusterInspection inspection)
        => AnalysedOf(inspection).SelectMany(workload => workload.Template.Containers.Select(container => (workload, container)));

    /// <summary>
    /// Namespace-scoped, as Deployment and StatefulSet are; the scope comes from here so
    /// a rule naming another scope cannot be written on top of it.
    /// </summary>
    public static FindingResource ResourceOf(WorkloadInspection workload) => FindingResource.OfWorkload(workload);

    /// <summary>
    /// A null container leaves the finding naming only the workload.
    /// </summary>
    public static Finding Of(FindingRule rule, WorkloadInspection workload, TemplateContainerInspection? container = null)
        => new()
        {
            Rule = rule,
            Resource = ResourceOf(workload),
            Container = container?.Name,
        };
}
