using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// An autoscaler persistently at its maximum replica count — scaled the most it may, and still limited.
/// </summary>
/// <remarks>
/// <c>TooManyReplicas</c> is the controller's own judgement that the recommendation exceeds <c>maxReplicas</c>,
/// so the name of the reason is the rule, not a coincidence of words. <i>Persistent</i> means the limiting
/// condition has held for longer than <see cref="Grace"/>.
/// </remarks>
public sealed class HpaAtMaximumRule : IAnalysisRule
{
    /// <summary>
    /// A limiting condition must have held strictly longer than this. One held for exactly ten
    /// minutes raises nothing.
    /// </summary>
    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(10);

    public FindingRule Rule => FindingRules.HpaAtMaximum;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        return inspection.Autoscalers.Where(autoscaler =>
        {
            // Current at or above Maximum qualifies. Below the maximum, a TooManyReplicas
            // condition alone is not enough.
            if (autoscaler.Current < autoscaler.Maximum)
            {
                return false;
            }
            InspectedCondition? limited = autoscaler.Limited;
            // A condition without a Since time never qualifies, which is why Since can be read
            // after the filter. For example, a condition since 12:00 checked at 12:10 is not
            // reported, while one checked at 12:11 is.
            return limited is { Holds: true, Reason: "TooManyReplicas", Since: { } since } && now - since > Grace;
        }).Select(autoscaler => new Finding
        {
            Rule = Rule,
            Resource = AutoscalerFindings.ResourceOf(autoscaler),
            Count = autoscaler.Current,
            Total = autoscaler.Maximum,
            At = autoscaler.Limited!.Since
        });
    }
}
