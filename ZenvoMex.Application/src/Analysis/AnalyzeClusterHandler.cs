using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Composition;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Domain.Analysis;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Analysis;

/// <summary>Evaluates the analysis rules over what is live in a cluster.</summary>
[Query]
public sealed record AnalyzeCluster : IQuery<ClusterAnalysisView>
{
    /// <summary>The cluster analysed, by its name in the kubeconfig file.</summary>
    public required string Context { get; init; }

    /// <summary>The namespace analysed; otherwise the whole cluster.</summary>
    public string? Namespace { get; init; }

    /// <summary>Whether what is recorded for this cluster is discarded and there is looked again.</summary>
    public bool Again { get; init; }
}

/// <summary>Runs the analysis over the recorded state of a cluster.</summary>
internal sealed partial class AnalyzeClusterHandler(
    IAnalysisSuppressionsStore suppressions,
    IEnumerable<IAnalysisRule> rules,
    TimeProvider time,
    ILogger<AnalyzeCluster> log,
    RecentInspections recent,
    Recommendations.RightsizingHistories histories) : IQueryHandler<AnalyzeCluster, ClusterAnalysisView>
{
    /// <summary>
    /// Reads the recent state of the cluster, then the confirmed suppressions
    /// of the cluster, then the rightsizing histories of what was read, and
    /// runs every rule over it.
    /// </summary>
    public async Task<ClusterAnalysisView> HandleAsync(AnalyzeCluster query, CancellationToken cancellationToken)
    {
        // A null query is refused before anything is read from the cluster or the store.
        ArgumentNullException.ThrowIfNull(query);

        // Again is passed through, so a query that sets it makes the recorded state be discarded
        // and the cluster looked at anew.
        var inspected = await recent.InspectAsync(
            query.Context,
            query.Namespace,
            cancellationToken,
            query.Again);
        var inspection = inspected.Inspection;

        // Suppressions are read before any rule runs; every finding is matched against this one
        // snapshot, so a suppression written meanwhile shows only on the next analysis.
        var ignored = await suppressions.ReadAsync(query.Context, cancellationToken);

        var now = time.GetUtcNow();
        // Histories are read for the inspection just taken, so that rules comparing usage over
        // time see the same resources they evaluate.
        inspection = inspection with
        {
            Histories = await histories.ReadAsync(query.Context, inspection, cancellationToken)
        };
        // The sort is total and ordinal: severity, then rule, namespace, name and container, so
        // two runs over the same state list findings in the same order whatever order the rules
        // were registered in.
        var findings = rules
            .SelectMany(rule => Evaluate(rule, inspection, now))
            .OrderBy(finding => finding.Severity)
            .ThenBy(finding => finding.Rule.Id, StringComparer.Ordinal)
            .ThenBy(finding => finding.Resource.Namespace, StringComparer.Ordinal)
            .ThenBy(finding => finding.Resource.Name, StringComparer.Ordinal)
            .ThenBy(finding => finding.Container, StringComparer.Ordinal)
            .Select(finding => ViewOf(finding, ignored.CoveringOf(finding)))
            .ToList();

        // At is the one instant handed to every rule, so the view's time and the rules' notion of
        // now agree.
        return new ClusterAnalysisView
        {
            Namespace = query.Namespace,
            At = now,
            Findings = findings
        };
    }

    /// <summary>
    /// One rule of the set; if it failed, that failure is a finding of its own,
    /// and the other rules are not held back.
    /// </summary>
    private IReadOnlyList<Finding> Evaluate(IAnalysisRule rule, ClusterInspection inspection, DateTimeOffset now)
    {
        // Results are copied into a list inside the try, so a rule that yields lazily and throws
        // partway is caught here too, and its partial findings are dropped.
        try
        {
            var findings = new List<Finding>();
            findings.AddRange(rule.Evaluate(inspection, now));
            return findings;
        }
        catch (Exception error)
        {
            // The failed rule stands in as the resource of the finding, so each failing rule gives
            // exactly one finding, named after its id.
            var failed = rule.Rule.Id;
            RuleFailed(log, failed, error);
            return
            [
                new Finding
                {
                    // This finding is ordered and matched against suppressions like any other, so
                    // a person can silence a rule's failure as well.
                    Rule = FindingRules.AnalysisRuleFailed,
                    Resource = new FindingResource { Kind = "AnalysisRule", Name = failed },
                    Detail = failed
                }
            ];
        }
    }

    /// <summary>
    /// A finding as it reads at the edge — severities, rules and sections by
    /// their stable identities. The recommendation, the part, the count and the
    /// total say what sits behind what is read: what to set, which kind of
    /// resource, how many trouble this is, and how many others share it.
    /// </summary>
    private static FindingView ViewOf(Finding finding, FindingSuppression? suppression) => new()
    {
        Rule = finding.Rule.Id,
        Severity = finding.Severity switch
        {
            Domain.Analysis.FindingSeverity.Information => Contracts.Analysis.FindingSeverity.Information,
            Domain.Analysis.FindingSeverity.Warning => Contracts.Analysis.FindingSeverity.Warning,
            _ => Contracts.Analysis.FindingSeverity.Error
        },
        Category = finding.Category switch
        {
            Domain.Analysis.FindingCategory.Failure => Contracts.Analysis.FindingCategory.Failure,
            Domain.Analysis.FindingCategory.Reliability => Contracts.Analysis.FindingCategory.Reliability,
            _ => Contracts.Analysis.FindingCategory.Recommendation
        },
        Documentation = finding.Rule.Documentation?.ToString(),
        Kind = finding.Resource.Kind,
        ApiVersion = finding.Resource.ApiVersion,
        Namespace = finding.Resource.Namespace,
        Name = finding.Resource.Name,
        Container = finding.Container,
        Part = finding.Part,
        Detail = finding.Detail,
        Recommendation = finding.Recommendation is null
            ? null
            : Recommendations.RecommendationViews.ViewOf(finding.Recommendation),
        Ignored = suppression is null
            ? null
            : new FindingSuppressionView
            {
                Rule = suppression.Rule,
                Kind = suppression.Resource?.Kind,
                Namespace = suppression.Resource?.Namespace,
                Name = suppression.Resource?.Name,
                At = suppression.At
            },
        Related = finding.Related,
        Count = finding.Count,
        Total = finding.Total,
        At = finding.At
    };

    /// <summary>
    /// Logged at Warning rather than rethrown, since a single faulty rule must not cost the user
    /// the findings of all the others.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "The rule '{Rule}' of the analysis failed and found nothing; the other rules found what they found.")]
    private static partial void RuleFailed(ILogger logger, string rule, Exception exception);
}
