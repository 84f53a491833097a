using Jalronor.Sdk.Desktop.Links;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Analysis;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The analysis tool window: the cluster analyzed, its findings laid out by category, ignored and
/// brought back, and what a finding opens.
/// </summary>
public sealed partial class ClusterScreen
{
    /// <summary>The cluster and namespace the analysis on show is of.</summary>
    private (string Context, string? Namespace)? _analysisOf;

    /// <summary>Whether the analysis tool window has been shown, so the tick analyzes only for someone looking.</summary>
    private bool _analysisShown;

    /// <summary>What the findings were last laid out of, so an unchanged drawing is not laid out again.</summary>
    private (ClusterAnalysisView, FindingCategory?, bool, IReadOnlySet<string>)? _findingsLaidOf;

    private Func<CancellationToken, Task<long>>? _analysisRefresh;

    private FindingCategory? FindingsCategory => _findingsCategory;

    /// <summary>The category the findings are limited to; none shows them all.</summary>
    private Task ShowFindingsOfAsync(FindingCategory? category)
    {
        _findingsCategory = category;
        return LayTheFindingsAsync();
    }

    private void DrawTheFindings() => _ = LayTheFindingsAsync();

    /// <summary>Lays the findings out again where what they show changed, then draws the tool window.</summary>
    private async Task LayTheFindingsAsync()
    {
        try
        {
            if (_analysis is { } analysis)
            {
                var of = (analysis, _findingsCategory, _ignoredShown, _findingsCollapsed);
                if (_findings is null || _findingsLaidOf != of)
                {
                    _findingsLaidOf = of;
                    _findings = await Dispatcher.QueryAsync(new LayClusterFindings
                    {
                        Analysis = analysis,
                        Category = _findingsCategory,
                        ShowIgnored = _ignoredShown,
                        Collapsed = _findingsCollapsed,
                        Previous = _findings!,
                    }, _leaving.Token);
                }
            }

            _analysisRegion.Update(Next);
        }
        catch (OperationCanceledException) when (_leaving.IsCancellationRequested)
        {
            // Left
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>Analyzes the open cluster afresh.</summary>
    private void AnalyzeAgain() => _ = AnalyzeAsync(again: true);

    /// <summary>Analyzes again where the cluster or the namespace moved away from the analysis on show.</summary>
    private void AnalyzeAgainIfMoved(string? context)
    {
        if (context is null)
        {
            StopAnalyzing();
            _analysis = null;
            _findings = null;
            _analysisOf = null;
            return;
        }

        if (_analysisShown && _analysisOf != (context, Session.Namespace))
        {
            _ = AnalyzeAsync(again: false);
        }
    }

    private async Task AnalyzeAsync(bool again)
    {
        if (Session.Connection is not { } connection)
        {
            return;
        }

        LetGo(_analysisReading);
        var reading = _analysisReading = WhileHere();
        var of = (connection.Context, Session.Namespace);
        _analyzing = true;
        _analysisFailure = null;
        DrawTheFindings();

        try
        {
            _analysis = await Dispatcher.QueryAsync(
                new AnalyzeCluster { Context = of.Context, Namespace = of.Namespace, Again = again },
                reading.Token);
            _analysisOf = of;
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Asked again, or left
            return;
        }
        catch (Exception exception)
        {
            _analysisFailure = exception.Message;
        }
        finally
        {
            if (ReferenceEquals(_analysisReading, reading))
            {
                _analyzing = false;
            }
        }

        await LayTheFindingsAsync();
    }

    private void StopAnalyzing()
    {
        LetGo(_analysisReading);
        _analysisReading = null;
        _analyzing = false;
    }

    /// <summary>What the analysis asks on every tick: the cluster analyzed again while its window has been shown.</summary>
    private Func<CancellationToken, Task<long>> RefreshOfTheAnalysis => _analysisRefresh ??= async cancellationToken =>
    {
        if (_analysisShown && !_analyzing)
        {
            await InvokeAsync(() => AnalyzeAsync(again: false)).WaitAsync(cancellationToken);
        }

        return _analysisTicks.Value + 1;
    };

    /// <summary>The analysis window shown: the cluster is analyzed the first time.</summary>
    private void AnalysisShown()
    {
        _analysisShown = true;
        if (_analysis is null && !_analyzing)
        {
            _ = AnalyzeAsync(again: false);
        }
    }

    private void OpenTheAnalysis()
    {
        Show("analysis");
        AnalysisShown();
    }

    private async Task OpenTheRecommendationsAsync()
    {
        await ShowFindingsOfAsync(FindingCategory.Recommendation);
        OpenTheAnalysis();
    }

    /// <summary>Ignores one finding of the cluster, and analyzes again without it.</summary>
    private Task IgnoreAsync(FindingView finding) => IgnoringAsync(context => new IgnoreFinding
    {
        Context = context,
        Rule = finding.Rule,
        Kind = finding.Kind,
        Namespace = finding.Namespace,
        Name = finding.Name,
    });

    /// <summary>Ignores a rule everywhere in the cluster.</summary>
    private Task IgnoreRuleAsync(string rule) => IgnoringAsync(context => new IgnoreRule { Context = context, Rule = rule });

    /// <summary>Brings back what was ignored.</summary>
    private Task StopIgnoringAsync(FindingSuppressionView suppression) =>
        IgnoringAsync(context => new StopIgnoring { Context = context, Suppression = suppression });

    private async Task IgnoringAsync(Func<string, Jalronor.Sdk.Application.Commands.ICommand> change)
    {
        if (Session.Connection is not { } connection)
        {
            return;
        }

        await Dispatcher.SendAsync(change(connection.Context));
        await AnalyzeAsync(again: false);
    }

    /// <summary>The documentation of the finding's rule, in the browser.</summary>
    private Task LearnMoreAsync(FindingView finding) =>
        Uri.TryCreate(finding.Documentation, UriKind.Absolute, out var address)
            ? Dispatcher.SendAsync(new OpenExternalLink(address), _leaving.Token)
            : Task.CompletedTask;

    /// <summary>The kind of the resource a finding is about.</summary>
    private ResourceKindView KindOf(FindingView finding) =>
        KindOf(new ResourceIdentity { ApiVersion = finding.ApiVersion ?? "v1", Kind = finding.Kind, Namespace = finding.Namespace, Name = finding.Name });

    private void OpenTheManifestOf(FindingView finding) => OpenManifest(KindOf(finding), finding.Namespace, finding.Name);

    private void OpenTheMetricsOf(FindingView finding) => OpenMetrics(KindOf(finding), finding.Namespace, finding.Name);

    /// <summary>The pod's log, or the logs of the workload's pods.</summary>
    private void OpenTheLogsOf(FindingView finding)
    {
        if (finding.Namespace is not { } space)
        {
            return;
        }

        if (finding.Kind == "Pod")
        {
            OpenLogsOf(space, finding.Name, finding.Container);
        }
        else
        {
            OpenWorkloadLogs(KindOf(finding), space, finding.Name);
        }
    }
}
