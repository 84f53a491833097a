namespace ZenvoMex.Domain.Analysis.Rules;

/// <summary>
/// Frequent warning events on an object — a Back-Off restarting a container, a FailedMount, and the like.
/// </summary>
/// <remarks>
/// The finding names the object by <see cref="ObjectWarnings.Resource"/>, carries the reason in
/// <see cref="Finding.Detail"/> and the number of events seen in <see cref="Finding.Count"/>.
/// </remarks>
public sealed class FrequentWarningEventsRule : IAnalysisRule
{
    /// <summary>Events of one reason on one object before the finding is raised.</summary>
    public const int Threshold = 10;

    public FindingRule Rule => FindingRules.FrequentWarningEvents;

    /// <inheritdoc />
    public IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(inspection);

        // The comparison is inclusive, so exactly ten events of one reason already raise the
        // finding. Each warnings entry raises at most one finding, and Count carries the full
        // number seen, not the excess over the threshold.
        return inspection.Warnings.Where(warnings => warnings.Count >= Threshold).Select(warnings => new Finding
        {
            Rule = Rule,
            Resource = warnings.Resource,
            Detail = warnings.Reason,
            Count = warnings.Count
        });
    }
}
