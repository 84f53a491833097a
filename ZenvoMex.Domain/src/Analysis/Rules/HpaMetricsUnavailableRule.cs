using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// An autoscaler whose metrics could not be computed, and whose target is therefore pinned at the
/// replica count now and scales on nothing.
/// </summary>
/// <remarks>
/// Raised when the autoscaler's active condition is <c>False</c>; the finding carries the condition's message,
/// or its reason when there is no message.
/// </remarks>
public sealed class HpaMetricsUnavailableRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.HpaMetricsUnavailable;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Only the literal status "False" raises the finding. A missing Active condition or an
        // "Unknown" status raises nothing.
        return inspection.Autoscalers.Where(autoscaler => autoscaler.Active is { Status: "False" })
            .Select(autoscaler => new Finding
            {
                Rule = Rule,
                Resource = AutoscalerFindings.ResourceOf(autoscaler),
                Detail = autoscaler.Active!.Message ?? autoscaler.Active.Reason,
                At = autoscaler.Active.Since
            });
    }
}
