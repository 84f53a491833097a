/*
 * Flags containers from PodFindings that have five or more restarts and whose last end was less
 * than an hour before now, carrying the restart count and that end time.
 */
namespace ZenvoMex.Domain.Analysis.Rules;

public sealed class PodFrequentRestartsRule : IAnalysisRule
{
    public const int Restarts = 5;

    public static readonly TimeSpan Window = TimeSpan.FromHours(1);

    public FindingRule Rule => FindingRules.PodFrequentRestarts;

    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // Containers with no last end are filtered out here, so the LastEnd! in Select is never
        // null.
        return PodFindings.ContainersOf(inspection)
            .Where(each => each.Container.Restarts >= Restarts
                && each.Container.LastEnd?.At is { } at
                && now - at < Window)
            .Select(each => PodFindings.Of(Rule, each.Pod, each.Container) with
            {
                Count = each.Container.Restarts,
                At = each.Container.LastEnd!.At,
            });
    }
}
