using System.Linq;

namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Finds workload containers that declare no memory limit. A container
/// without one can take the whole node under memory pressure.
/// </summary>
public sealed class ContainerNoMemoryLimitRule : IAnalysisRule
{
    /// <inheritdoc />
    public FindingRule Rule => FindingRules.ContainerNoMemoryLimit;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(
        ClusterInspection inspection,
        DateTimeOffset now)
    {
        // Checked up front because the returned sequence is lazy and would otherwise fail only
        // when enumerated.
        ArgumentNullException.ThrowIfNull(inspection);

        return WorkloadFindings.ContainersOf(inspection)
            .Where(pair => pair.Container.Resources.MemoryLimit is null)
            .Select(pair => WorkloadFindings.Of(Rule, pair.Workload, pair.Container));
    }
}
