namespace ZenvoMex.Domain.Analysis.Rules;

public sealed class WorkloadUnavailableRule : IAnalysisRule
{
    /// <summary>How long a rollout may leave the workload short before it is worth saying.</summary>
    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(10);

    public FindingRule Rule => FindingRules.WorkloadUnavailable;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // This rule, unlike the others here, does not skip system namespaces.
        foreach (WorkloadInspection workload in inspection.Workloads.Where(WorkloadFindings.IsReplicated))
        {
            // A deadline already exceeded is reported at once, without the grace.
            bool timedOut = workload.Rollout?.Reason == "ProgressDeadlineExceeded";

            // A stall is measured from the last sign of progress: measuring from the
            // rollout's start would say within ten minutes that a rollout still
            // advancing had exceeded the grace.
            DateTimeOffset since = workload.Rollout?.UpdatedAt ?? workload.Rollout?.Since ?? workload.CreatedAt;

            // && binds tighter than ||, so the grace applies only to the shortfall, never to a
            // timed-out rollout.
            if (timedOut || workload.Ready < workload.Desired && now - since > Grace)
            {
                yield return new Finding
                {
                    Rule = Rule,
                    Resource = new FindingResource
                    {
                        Kind = workload.Kind,
                        Namespace = workload.Namespace,
                        Name = workload.Name,
                    },
                    Count = workload.Ready,
                    Total = workload.Desired,
                    Detail = timedOut ? "ProgressDeadlineExceeded" : null,
                };
            }
        }
    }
}
