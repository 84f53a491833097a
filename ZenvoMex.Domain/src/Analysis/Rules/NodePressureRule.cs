/*
 * Reports node pressure: each node is checked against every condition type in
 * NodeInspection.Pressures, and each condition that holds yields its own finding, so a node under
 * two pressures yields two.
 */
namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>A node reporting one of the pressure conditions, such as memory, disk or PID pressure.</summary>
public sealed class NodePressureRule : IAnalysisRule
{
    public FindingRule Rule => FindingRules.NodePressure;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        foreach (NodeInspection node in inspection.Nodes)
        {
            foreach (string type in NodeInspection.Pressures)
            {
                InspectedCondition? pressure = node.ConditionOf(type);
                // A missing condition counts as no pressure, the same as one reported but not
                // holding.
                if (pressure is not null && pressure.Holds)
                {
                    // Part carries the type, so findings for one node differ by it.
                    yield return new Finding
                    {
                        Rule = Rule,
                        Resource = new FindingResource { Kind = "Node", Name = node.Name },
                        Part = type,
                        Detail = type,
                        At = pressure.Since
                    };
                }
            }
        }
    }
}
