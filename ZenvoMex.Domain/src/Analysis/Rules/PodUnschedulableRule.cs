namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// The PodScheduled condition's message carries the node's own refusals; no desktop
/// rule checked it, so a pod stuck Pending for want of a node said nothing.
/// </summary>
public sealed class PodUnschedulableRule : IAnalysisRule
{
    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(5);

    public FindingRule Rule => FindingRules.PodUnschedulable;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // All of Pending, a false PodScheduled status and the Unschedulable reason are needed; a
        // pod merely waiting for an image stays out.
        return inspection.Pods
            .Where(pod => pod is { Phase: "Pending", Scheduled: { Status: "False", Reason: "Unschedulable" } }
                && now - pod.CreatedAt > Grace)
            .Select(pod => new Finding
            {
                Rule = Rule,
                Resource = PodFindings.ResourceOf(pod),
                Detail = pod.Scheduled.Message,
            });
    }
}
