/*
 * Renders three tool-window areas of the cluster screen: the log view, the terminal tab strip with
 * the terminal panes, and the analysis findings panel. Each render method reads the screen's
 * fields (_log, _terminals, _terminal and the analysis fields) and hands child components their
 * values. It also hands them callbacks that lead back into the screen's own methods, so changes
 * made in a child flow back into that shared state. Many callbacks are passed through Within with
 * Regions.Analysis or Regions.None rather than calling the target directly. The long arguments of
 * the content methods are ignored, so each returns the same render method as a fragment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Terminals;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Logs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : ComponentBase, IAsyncDisposable, IClusterTabNames
{
    /// <summary>
    /// Shows a LogView bound to the current log when one is open, and otherwise a paragraph with
    /// the localized empty message.
    /// </summary>
    private void RenderLog(RenderTreeBuilder builder)
    {
        // The pattern copies _log into the local log, so every callback below captures this log
        // object rather than the field, even if _log is replaced later.
        if (_log is { } log)
        {
            builder.OpenComponent<LogView>(116);
            builder.AddComponentParameter(117, "Label", (string)Text["Cluster_Logs_Label", log.Title]);
            builder.AddComponentParameter(118, "Lines", log.Lines);
            builder.AddComponentParameter(119, "Containers", log.ContainerNames);
            builder.AddComponentParameter(120, "Container", log.Container);
            // The container, previous and following callbacks change the tab at once, so the event
            // completes as soon as they return.
            builder.AddComponentParameter(121, "ContainerChanged", EventCallback.Factory.Create<string>(this, new Action<string>(container => ChooseContainer(log, container))));
            // The option to read the previous container's output is offered only when the log is
            // not a workload log.
            builder.AddComponentParameter(122, "OffersPrevious", !log.IsWorkload);
            builder.AddComponentParameter(123, "Previous", log.Previous);
            builder.AddComponentParameter(124, "ReadingPrevious", log.ReadingPrevious);
            builder.AddComponentParameter(125, "ReadingPreviousChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(previous => ReadPrevious(log, previous))));
            builder.AddComponentParameter(126, "Following", log.Following);
            builder.AddComponentParameter(127, "FollowingChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(following => FollowTheEnd(log, following))));
            builder.AddComponentParameter(128, "SoftWrap", log.SoftWrap);
            // The soft-wrap and timestamp callbacks return tasks, so unlike the container,
            // previous and following ones the event waits for them to finish.
            builder.AddComponentParameter(129, "SoftWrapChanged", EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(wrapped => WrapAsync(log, wrapped))));
            builder.AddComponentParameter(130, "Timestamps", log.Timestamps);
            builder.AddComponentParameter(131, "TimestampsChanged", EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(shown => ShowTimestampsAsync(log, shown))));
            builder.AddComponentParameter(132, "OnClear", EventCallback.Factory.Create(this, new Action(() => Clear(log))));
            builder.AddComponentParameter(133, "Downloading", log.Downloading);
            // The download is awaited through Within with Regions.None, and log.Downloading above
            // lets the view show progress while it runs.
            builder.AddComponentParameter(134, "OnDownload", EventCallback.Factory.Create(this, new Func<Task>(async () => await Within(Regions.None, () => DownloadAsync(log)))));
            builder.AddComponentParameter(135, "Notice", NoticeOf(log));
            // Keying by the log object makes the renderer build a fresh LogView when a different
            // log is shown, instead of reusing the old instance with stale internal state.
            builder.SetKey(log);
            // The captured instance is stored in _logView, so other screen code can reach the
            // rendered view directly.
            builder.AddComponentReferenceCapture(136, value => _logView = (LogView)value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(137, "p");
        builder.AddAttribute(138, "class", "cluster-logs-empty");
        // The data-message attribute carries the resource key next to the translated text, so the
        // element can be found whatever the language.
        builder.AddAttribute(139, "data-message", "Cluster_Logs_Empty");
        builder.AddContent(141, (string)Text["Cluster_Logs_Empty"]);
        builder.CloseElement();
    }

    /// <summary>
    /// The method group converts to a RenderFragment, and the long argument plays no part in the
    /// result.
    /// </summary>
    private RenderFragment TerminalTabsContent(long _) => RenderTerminalTabs;

    private void RenderTerminalTabs(RenderTreeBuilder builder)
    {
        // The tab strip appears only while at least one terminal exists. With none, nothing is
        // rendered here and RenderTerminals shows the empty message instead.
        if (_terminals.Count > 0)
        {
            builder.OpenComponent<HeaderTabs>(142);
            builder.AddComponentParameter(143, "Label", (string)Text["Cluster_Terminal_Tabs"]);
            builder.AddComponentParameter(144, "Tabs", TerminalTabs);
            // Selected is null when no terminal is current, so no tab is marked.
            builder.AddComponentParameter(145, "Selected", _terminal?.Key);
            builder.AddComponentParameter(146, "SelectedChanged", EventCallback.Factory.Create<string>(this, new Action<string>(SelectTerminal)));
            builder.AddComponentParameter(147, "OnClose", EventCallback.Factory.Create<string>(this, new Func<string, Task>(CloseTerminalAsync)));
            builder.AddComponentReferenceCapture(148, value => _terminalTabs = (HeaderTabs)value);
            builder.CloseComponent();
        }
    }

    private RenderFragment TerminalsContent(long _) => RenderTerminals;

    private void RenderTerminals(RenderTreeBuilder builder)
    {
        if (_terminals.Count > 0)
        {
            // Every terminal stays rendered and only the current one is visible. Switching tabs
            // therefore toggles the hidden attribute instead of tearing down each Terminal
            // component and its feed.
            foreach (var terminal in _terminals)
            {
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "cluster-terminal");
                // Blazor leaves out a boolean attribute whose value is false, so the current
                // terminal gets no hidden attribute at all.
                builder.AddAttribute(151, "hidden", !ReferenceEquals(terminal, _terminal));
                // Keying by the terminal object keeps each Terminal component tied to its own
                // session when another terminal in the list is closed.
                builder.SetKey(terminal);
                // The notice block is added only when NoticeOf returns a value for this terminal.
                if (NoticeOf(terminal) is { } notice)
                {
                    builder.OpenElement(153, "div");
                    builder.AddAttribute(154, "class", "cluster-terminal-notice");
                    builder.AddContent(156, notice);
                    builder.CloseElement();
                }
                builder.OpenComponent<Terminal>(157);
                builder.AddComponentParameter(158, "Feed", terminal.Feed);
                builder.AddComponentParameter(159, "Label", (string)Text["Cluster_Terminal_Label", terminal.Title]);
                // Each foreach iteration has its own terminal variable, so input and resize events
                // reach the session they were rendered for.
                builder.AddComponentParameter(160, "OnInput", EventCallback.Factory.Create<string>(this, new Func<string, Task>(text => TypeAsync(terminal, text))));
                builder.AddComponentParameter(161, "OnResize", EventCallback.Factory.Create<TerminalSize>(this, new Func<TerminalSize, Task>(size => ResizeTerminalAsync(terminal, size))));
                // The component instance is stored on the terminal object itself, not in a screen
                // field, because several terminals are rendered at once.
                builder.AddComponentReferenceCapture(162, value => terminal.View = (Terminal)value);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(163, "p");
            builder.AddAttribute(164, "class", "cluster-terminal-empty");
            builder.AddAttribute(165, "data-message", "Cluster_Terminal_Empty");
            builder.AddContent(167, (string)Text["Cluster_Terminal_Empty"]);
            builder.CloseElement();
        }
    }

    private RenderFragment AnalysisContent(long _) => RenderAnalysis;

    private void RenderAnalysis(RenderTreeBuilder builder)
    {
        // The observed region is given _analysisTicks as its state, along with the refresh
        // delegate and interval, and renders NoUsageContent as its child.
        builder.OpenComponent<ObservedRegion<long>>(168);
        builder.AddComponentParameter(169, "State", _analysisTicks);
        builder.AddComponentParameter(170, "Refresh", RefreshOfTheAnalysis);
        builder.AddComponentParameter(171, "Interval", AnalysisInterval);
        builder.AddComponentParameter(172, "ChildContent", NoUsageContent);
        builder.CloseComponent();

        builder.OpenComponent<ClusterFindings>(174);
        // Findings are passed only once an analysis exists. Before that Drawing is null even if
        // _findings holds a value.
        builder.AddComponentParameter(175, "Drawing", _analysis is null ? null : _findings);
        builder.AddComponentParameter(176, "Analyzing", _analyzing);
        builder.AddComponentParameter(177, "Failure", _analysisFailure);
        builder.AddComponentParameter(178, "Selected", _findingSelected);
        // Selection, collapse, width and show-ignored changes are plain field assignments made
        // inside Within with Regions.Analysis.
        builder.AddComponentParameter(179, "SelectedChanged", EventCallback.Factory.Create<string>(this, new Action<string>(key => Within(Regions.Analysis, () => _findingSelected = key))));
        builder.AddComponentParameter(180, "CollapsedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, new Action<IReadOnlySet<string>>(keys => Within(Regions.Analysis, () => _findingsCollapsed = keys))));
        builder.AddComponentParameter(181, "Category", FindingsCategory);
        builder.AddComponentParameter(182, "CategoryChanged", EventCallback.Factory.Create<FindingCategory?>(this, new Func<FindingCategory?, Task>(category => Within(Regions.Analysis, () => ShowFindingsOfAsync(category)))));
        builder.AddComponentParameter(183, "Width", _findingsWidth);
        builder.AddComponentParameter(184, "OnResize", EventCallback.Factory.Create<int>(this, new Action<int>(width => Within(Regions.Analysis, () => _findingsWidth = width))));
        builder.AddComponentParameter(185, "OnAnalyze", EventCallback.Factory.Create(this, new Action(() => Within(Regions.Analysis, AnalyzeAgain))));
        // The open, metrics and logs handlers are passed as method groups without Within, unlike
        // most of the callbacks around them.
        builder.AddComponentParameter(186, "OnOpen", EventCallback.Factory.Create<FindingView>(this, new Action<FindingView>(OpenTheManifestOf)));
        builder.AddComponentParameter(187, "OnMetrics", EventCallback.Factory.Create<FindingView>(this, new Action<FindingView>(OpenTheMetricsOf)));
        builder.AddComponentParameter(188, "OnLogs", EventCallback.Factory.Create<FindingView>(this, new Action<FindingView>(OpenTheLogsOf)));
        builder.AddComponentParameter(189, "OnTopology", EventCallback.Factory.Create<FindingView>(this, new Action<FindingView>(finding => OpenTheTopologyOf(finding))));
        builder.AddComponentParameter(190, "OnTimeline", EventCallback.Factory.Create<FindingView>(this, new Action<FindingView>(finding => OpenTheTimelineOf(finding))));
        // Learning more is awaited inside Within with Regions.None rather than the analysis
        // region.
        builder.AddComponentParameter(191, "OnLearnMore", EventCallback.Factory.Create<FindingView>(this, new Func<FindingView, Task>(finding => Within(Regions.None, () => LearnMoreAsync(finding)))));
        // Applying a recommendation calls the handler directly, without Within.
        builder.AddComponentParameter(192, "OnApplyRecommendation", EventCallback.Factory.Create<FindingView>(this, new Func<FindingView, Task>(ApplyTheRecommendationOfAsync)));
        builder.AddComponentParameter(193, "ShowIgnored", _ignoredShown);
        builder.AddComponentParameter(194, "ShowIgnoredChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(shown => Within(Regions.Analysis, () => _ignoredShown = shown))));
        // Ignoring a finding or a rule and stopping an ignore are awaited inside Within with
        // Regions.Analysis.
        builder.AddComponentParameter(195, "OnIgnore", EventCallback.Factory.Create<FindingView>(this, new Func<FindingView, Task>(finding => Within(Regions.Analysis, () => IgnoreAsync(finding)))));
        builder.AddComponentParameter(196, "OnIgnoreRule", EventCallback.Factory.Create<string>(this, new Func<string, Task>(rule => Within(Regions.Analysis, () => IgnoreRuleAsync(rule)))));
        builder.AddComponentParameter(197, "OnStopIgnoring", EventCallback.Factory.Create<FindingSuppressionView>(this, new Func<FindingSuppressionView, Task>(suppression => Within(Regions.Analysis, () => StopIgnoringAsync(suppression)))));
        // When the panel reports being shown, AnalysisShown runs within the analysis region.
        builder.AddComponentParameter(198, "OnShown", EventCallback.Factory.Create(this, new Action(() => Within(Regions.Analysis, AnalysisShown))));
        builder.CloseComponent();
    }
}
