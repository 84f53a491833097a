using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Analysis;

/// <summary>
/// A projected analysis snapshot — the finding set an analysis use case produced, keyed and timed.
/// </summary>
[DesktopData]
public sealed partial record ClusterAnalysisView
{
    /// <summary>The namespace this snapshot was taken at; null for an unscoped snapshot.</summary>
    public string? Namespace { get; init; }

    public required DateTimeOffset At { get; init; }
    public required IReadOnlyList<FindingView> Findings { get; init; }

    /// <summary>
    /// Counts suppressed findings. Every other total here leaves them out: with three findings, one
    /// ignored, this is 1 and the severity counts total 2.
    /// </summary>
    public int IgnoredCount => Findings.Count(finding => finding.Ignored is not null);

    /// <summary>
    /// Sums only unsuppressed "requests-above-usage" findings that carry a recommendation. With
    /// none it is 0.
    /// </summary>
    public long CpuSlackMillicores => SlackOf().Sum(recommendation => recommendation.CpuSlackMillicores);

    public long MemorySlackBytes => SlackOf().Sum(recommendation => recommendation.MemorySlackBytes);

    public int CountOf(FindingSeverity severity) =>
        Findings.Count(finding => finding.Severity == severity && finding.Ignored is null);

    private IEnumerable<Recommendations.RecommendationView> SlackOf() =>
        Findings.Where(finding => finding.Rule == "requests-above-usage" && finding.Ignored is null)
            .Select(finding => finding.Recommendation)
            .OfType<Recommendations.RecommendationView>();
}
