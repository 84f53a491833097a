namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// "Replicated" deliberately means Deployment and StatefulSet — DaemonSet replicates by
/// node, Job is not a long-running workload.
/// </summary>
public sealed class WorkloadSingleReplicaRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.WorkloadSingleReplica;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return WorkloadFindings.AnalysedOf(inspection)
            .Where(workload => WorkloadFindings.IsReplicated(workload) && workload.Desired == 1
                && !inspection.Autoscalers.Any(autoscaler => autoscaler.Namespace == workload.Namespace
                    && autoscaler.TargetKind == workload.Kind && autoscaler.TargetName == workload.Name
                    && autoscaler.Minimum is not < 2))
            .Select(workload => WorkloadFindings.Of(Rule, workload));
    }
}
