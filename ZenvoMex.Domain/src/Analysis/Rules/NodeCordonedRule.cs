namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A node marked unschedulable — cordoned either by hand or by the autoscaler draining it.</summary>
/// <remarks>
/// The one rule that does not look at a node's conditions: readiness can be perfect on a cordoned node,
/// which is exactly what makes the flag worth reporting in its own right.
/// </remarks>
public sealed class NodeCordonedRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.NodeCordoned;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Nodes are cluster-scoped, so the resource carries no namespace. The flag alone decides,
        // with no grace period and no look at conditions.
        return inspection.Nodes.Where(node => node.Unschedulable).Select(node => new Finding
        {
            Rule = Rule,
            Resource = new FindingResource { Kind = "Node", Name = node.Name }
        });
    }
}
