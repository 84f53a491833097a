/*
 * Builds a ClusterAnalysisView from findings that mix rules, severities, slack and ignored flags,
 * then checks the totals it derives. Ignored findings are counted on their own and are left out of
 * both the severity counts and the slack sums.
 */
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Recommendations;

namespace ZenvoMex.Contracts.Tests;

public sealed class AnalysisTotalsTests
{
    static readonly DateTimeOffset At = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The helper attaches a recommendation only when cpuSlack is not zero, and sets memory slack
    /// to cpuSlack × 1024, so one number drives both sums.
    /// </summary>
    static FindingView Of(string rule, FindingSeverity severity, long cpuSlack = 0, bool ignored = false) => new()
    {
        Rule = rule, Severity = severity, Category = FindingCategory.Recommendation, Kind = "Deployment", Name = "web",
        Recommendation = cpuSlack == 0 ? null : new RecommendationView
        {
            Kind = "Deployment", Namespace = "shop", Name = "web", Container = "app", Outcome = RecommendationOutcome.Recommended,
            CoveredHours = 24, Current = new RightsizingResourcesView(), CpuSlackMillicores = cpuSlack, MemorySlackBytes = cpuSlack * 1024,
        },
        Ignored = ignored ? new FindingSuppressionView { Rule = rule, At = At } : null,
    };

    [Fact]
    public void Ignored_findings_are_counted_apart_and_left_out_of_the_severity_counts_and_the_slack()
    {
        var analysis = new ClusterAnalysisView
        {
            At = At,
            Findings =
            [
                Of(RecommendationView.SlackRule, FindingSeverity.Information, cpuSlack: 200),
                Of(RecommendationView.SlackRule, FindingSeverity.Information, cpuSlack: 50),
                Of(RecommendationView.SlackRule, FindingSeverity.Information, cpuSlack: 400, ignored: true),
                Of("pod-crash-loop", FindingSeverity.Error, cpuSlack: 900),
                Of("pod-crash-loop", FindingSeverity.Error, ignored: true),
            ],
        };

        // Two findings carry an Ignored suppression.
        Assert.Equal(2, analysis.IgnoredCount);
        // Of the two crash-loop errors, one is ignored, which leaves 1.
        Assert.Equal(1, analysis.CountOf(FindingSeverity.Error));
        Assert.Equal(2, analysis.CountOf(FindingSeverity.Information));
        // Only the slack rule's findings add slack: 200 + 50 = 250. The ignored 400 and the
        // crash-loop finding's 900 are left out.
        Assert.Equal(250, analysis.CpuSlackMillicores);
        // Memory slack follows the same findings: 250 × 1024.
        Assert.Equal(250 * 1024, analysis.MemorySlackBytes);
    }
}
