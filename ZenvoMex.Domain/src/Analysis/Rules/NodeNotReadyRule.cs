namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A node whose <c>Ready</c> condition does not hold.</summary>
/// <remarks>
/// A node with no reported <c>Ready</c> condition is not reported. The finding carries the condition's reason
/// and the time it last changed.
/// </remarks>
public sealed class NodeNotReadyRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.NodeNotReady;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach (NodeInspection node in inspection.Nodes)
        {
            InspectedCondition? ready = node.ConditionOf("Ready");
            // A node without a Ready condition is skipped rather than taken as not ready. Any
            // status that does not hold, including an unknown one, is reported.
            if (ready is not null && !ready.Holds)
            {
                yield return new Finding
                {
                    Rule = Rule,
                    Resource = new FindingResource { Kind = "Node", Name = node.Name },
                    Detail = ready.Reason,
                    At = ready.Since
                };
            }
        }
    }
}
