namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Found in the waiting state rather than on the end: by evaluation time a CrashLoopBackOff
/// container is running again, and its last end is weeks old.
/// </summary>
public sealed class PodCrashLoopRule : IAnalysisRule
{
    public const string CrashLoopBackOff = "CrashLoopBackOff";

    public FindingRule Rule => FindingRules.PodCrashLoop;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // The waiting reason is matched exactly and case-sensitively.
        return PodFindings.ContainersOf(inspection).Where(each => each.Container.WaitingReason == CrashLoopBackOff)
            .Select(each => PodFindings.Of(Rule, each.Pod, each.Container) with
            {
                Count = each.Container.Restarts,
                Detail = each.Container.LastEnd?.Reason,
                At = each.Container.LastEnd?.At,
            });
    }
}
