using System.Linq;

namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Finds workload containers with no liveness probe. CronJob
/// containers are skipped because cron jobs usually run one-shot work
/// without long-lived containers.
/// </summary>
public sealed class ContainerNoLivenessRule : IAnalysisRule
{
    /// <inheritdoc />
    public FindingRule Rule => FindingRules.ContainerNoLiveness;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(
        ClusterInspection inspection,
        DateTimeOffset now)
    {
        // Checked before the lazy query is built, so a null inspection throws on the call and not
        // later during enumeration.
        ArgumentNullException.ThrowIfNull(inspection);

        return WorkloadFindings.ContainersOf(inspection)
            .Where(pair =>
                pair.Workload.Kind != "CronJob"
                && !pair.Container.Liveness
            )
            .Select(pair => WorkloadFindings.Of(Rule, pair.Workload, pair.Container));
    }
}
