namespace ZenvoMex.Domain.Analysis.Rules;

public sealed class ReplicasOnOneNodeRule : IAnalysisRule
{
    public const string Spread = "spread";

    public FindingRule Rule => FindingRules.ReplicasOnOneNode;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // One node means there is nowhere to spread to.
        if (inspection.Nodes.Count < 2)
            return [];

        return WorkloadFindings.AnalysedOf(inspection)
            .Where(workload => workload.ReadyNodes is [_, _, ..] scheduled
                && scheduled.Distinct(StringComparer.Ordinal).Count() == 1)
            .Select(workload => WorkloadFindings.Of(Rule, workload) with
            {
                // Everything collapsed onto one node is the subject: a spread would
                // have put some of these somewhere else.
                Related = workload.ReadyNodes[0],
                Count = workload.ReadyNodes.Count,
                Detail = workload.Template.Spreads ? Spread : null,
            });
    }
}
