namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// A node drain evicts through a PodDisruptionBudget and ignores a bare delete; with several
/// replicas and no budget the drain has no way to keep the workload available.
/// </summary>
public sealed class WorkloadNoPdbRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.WorkloadNoPdb;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return WorkloadFindings.AnalysedOf(inspection)
            .Where(workload => WorkloadFindings.IsReplicated(workload) && workload.Desired >= 2
                && !inspection.DisruptionBudgets.Any(budget => budget.Namespace == workload.Namespace
                    && budget.Guards(workload.Template.Labels)))
            .Select(workload => WorkloadFindings.Of(Rule, workload) with
            {
                // How many replicas are desired.
                Count = workload.Desired,
            });
    }
}
