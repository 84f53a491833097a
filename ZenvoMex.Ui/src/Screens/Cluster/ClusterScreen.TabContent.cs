/*
 * Renders the body of one cluster-screen tab by testing the tab's runtime type. The tab types
 * handled are resource, overview, metrics, topology, timeline, dashboard and manifest. Each type's
 * state and per-tab callbacks are passed as parameters to a fixed set of components. Every branch
 * except the manifest branch opens an ObservedRegion<long> fed by the tab's Ticks or UsageReadings
 * and a refresh delegate. The resource, dashboard and manifest branches then build a table, board
 * or editor keyed on the tab object, and the remaining branches build a second ObservedRegion over
 * the tab's Shown drawing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Tables;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Tables;
using ZenvoMex.Ui.Components.Timeline;
using ZenvoMex.Ui.Components.Topology;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen
{
    /// <summary>Lays the tab shown in <paramref name="group"/> out by its kind.</summary>
    private RenderFragment TabOf(ClusterTab shown, int group, WindowArrangement arranged) => builder =>
    {
        // The type tests run in order and the first match wins. A tab that is none of these types,
        // or a null tab, adds nothing to the builder. Each branch uses its own range of sequence
        // numbers, so Blazor's diff never pairs frames from different branches when a group
        // switches tab kinds.
        if (shown is ResourceTab tab)
        {
            // The splash fragment is added before the usage region and the table, so it sits first
            // in this tab's output. The manifest branch does the same.
            builder.AddContent(0, SplashOf(tab));
            // UsageColumnsOf is evaluated here and again for the table's UsageColumns parameter.
            // The usage region exists only when that value is not None, and the table receives the
            // same value.
            if (UsageColumnsOf(tab) != UsageColumns.None)
            {
                builder.OpenComponent<ObservedRegion<long>>(1);
                builder.AddComponentParameter(2, "State", tab.UsageReadings);
                // The lambda captures this tab, so the refresh always reads usage for the tab
                // rendered here. The current selection or group does not change which tab it
                // reads.
                builder.AddComponentParameter(3, "Refresh", new Func<CancellationToken, Task<long>>(cancellation => RefreshTheUsageAsync(tab, cancellation)));
                builder.AddComponentParameter(4, "Interval", UsageInterval);
                // The resource branch sets Active from tab.Shown. The topology and timeline
                // branches use InView instead, and the overview, metrics and dashboard regions set
                // no Active at all.
                builder.AddComponentParameter(5, "Active", tab.Shown);
                builder.AddComponentParameter(6, "ChildContent", NoUsageContent);
                builder.CloseComponent();
            }
            builder.OpenComponent<ResourceTable>(7);
            builder.AddComponentParameter(8, "Rows", tab.Rows);
            builder.AddComponentParameter(9, "Total", tab.Total);
            builder.AddComponentParameter(10, "Shown", tab.Shown);
            builder.AddComponentParameter(11, "InView", tab.IsInView);
            builder.AddComponentParameter(12, "Label", KindLabel(tab.Kind.Name));
            builder.AddComponentParameter(13, "Table", tab.Kind.Name);
            // The namespace column is requested only when both conditions hold. For example, a
            // namespaced kind with Session.Namespace null gives true. The same kind with
            // Session.Namespace set gives false, and a kind that is not namespaced is always
            // false.
            builder.AddComponentParameter(14, "ShowNamespace", tab.Kind.IsNamespaced && Session.Namespace is null);
            builder.AddComponentParameter(15, "UsageColumns", UsageColumnsOf(tab));
            builder.AddComponentParameter(16, "Usage", tab.Usage);
            builder.AddComponentParameter(17, "UsageLost", tab.UsageLost);
            builder.AddComponentParameter(18, "OnInstallMetricsServer", EventCallback.Factory.Create(this, InstallTheMetricsServerAsync));
            builder.AddComponentParameter(19, "Loading", tab.Loading);
            builder.AddComponentParameter(20, "Slow", tab.Slow);
            builder.AddComponentParameter(21, "Truncated", tab.Truncated);
            // Empty text and notice are computed per tab from its current state on every render,
            // not stored on the tab.
            builder.AddComponentParameter(22, "EmptyText", EmptyTextOf(tab));
            builder.AddComponentParameter(23, "Notice", NoticeOf(tab));
            builder.AddComponentParameter(24, "Filter", tab.Filter);
            // Like every callback below, this lambda closes over the tab, so filter, selection and
            // sort changes go back to the same tab that produced the rows.
            builder.AddComponentParameter(25, "FilterChanged", EventCallback.Factory.Create<string>(this, filter => FilterTheRows(tab, filter)));
            builder.AddComponentParameter(26, "Selection", tab.Selection);
            builder.AddComponentParameter(27, "SelectionChanged", EventCallback.Factory.Create<ResourceSelection>(this, selection => KeepTheSelection(tab, selection)));
            builder.AddComponentParameter(28, "Sort", tab.Sort);
            builder.AddComponentParameter(29, "Changed", tab.Changed);
            builder.AddComponentParameter(30, "SortChanged", EventCallback.Factory.Create<TableSort>(this, sort => OrderTheRows(tab, sort)));
            // Column widths are looked up by kind name. A kind with no entry gets the dictionary's
            // default value, so tabs of the same kind share widths.
            builder.AddComponentParameter(31, "Widths", arranged.Columns.GetValueOrDefault(tab.Kind.Name));
            builder.AddComponentParameter(32, "OnResizeColumn", EventCallback.Factory.Create<ColumnWidth>(this, resized => ResizeColumnAsync(tab, resized)));
            // Hidden columns use the same per-kind lookup as widths and likewise fall back to the
            // default value when the kind has no entry.
            builder.AddComponentParameter(33, "Hidden", arranged.HiddenColumns.GetValueOrDefault(tab.Kind.Name));
            builder.AddComponentParameter(34, "HiddenChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, hidden => HideColumnsAsync(tab, hidden)));
            builder.AddComponentParameter(35, "Reconnecting", tab.Reconnecting);
            builder.AddComponentParameter(36, "OnRefresh", EventCallback.Factory.Create(this, () => Follow(tab)));
            builder.AddComponentParameter(37, "OnOpen", EventCallback.Factory.Create<ResourceSummaryView>(this, row => OpenManifest(tab, row)));
            builder.AddComponentParameter(38, "OnDelete", EventCallback.Factory.Create<IReadOnlyList<ResourceSummaryView>>(this, rows => AskToDelete(tab, rows)));
            builder.AddComponentParameter(39, "OnCopy", EventCallback.Factory.Create<ResourceCopy>(this, copy => CopyAsync(tab, copy)));
            // A default EventCallback has no delegate. Kinds whose Scaling is None therefore pass
            // a callback with HasDelegate false instead of AskToScaleAsync. The restart and
            // revision parameters follow the same pattern for kinds that are not restartable or
            // not revisioned.
            builder.AddComponentParameter(40, "OnScale", tab.Kind.Scaling == ResourceScaling.None ? default : EventCallback.Factory.Create<ResourceSummaryView>(this, row => AskToScaleAsync(tab, row)));
            builder.AddComponentParameter(41, "OnRestart", !tab.Kind.Restartable ? default : EventCallback.Factory.Create<ResourceSummaryView>(this, row => AskToRestart(tab, row)));
            // Pause and resume get delegates only when the kind name equals TheDeployments. For
            // every other kind both parameters are default. These two take method groups directly
            // and do not receive the tab.
            builder.AddComponentParameter(42, "OnPauseRollout", tab.Kind.Name == TheDeployments ? EventCallback.Factory.Create<ResourceSummaryView>(this, PauseRolloutAsync) : default);
            builder.AddComponentParameter(43, "OnResumeRollout", tab.Kind.Name == TheDeployments ? EventCallback.Factory.Create<ResourceSummaryView>(this, ResumeRolloutAsync) : default);
            builder.AddComponentParameter(44, "OnRevisions", !tab.Kind.Revisioned ? default : EventCallback.Factory.Create<ResourceSummaryView>(this, row => ShowTheRevisionsAsync(tab, row)));
            // LogsOf, MetricsOf, TopologyOf, TimelineOf, ForwardOf and TerminalOf are called with
            // the tab and return the delegate for the row action, rather than being lambdas built
            // here.
            builder.AddComponentParameter(45, "OnLogs", EventCallback.Factory.Create<ResourceSummaryView>(this, LogsOf(tab)));
            builder.AddComponentParameter(46, "OnMetrics", EventCallback.Factory.Create<ResourceSummaryView>(this, MetricsOf(tab)));
            builder.AddComponentParameter(47, "OnTopology", EventCallback.Factory.Create<ResourceSummaryView>(this, TopologyOf(tab)));
            builder.AddComponentParameter(48, "OnTimeline", EventCallback.Factory.Create<ResourceSummaryView>(this, TimelineOf(tab)));
            builder.AddComponentParameter(49, "OnForwardPort", EventCallback.Factory.Create<ResourceSummaryView>(this, ForwardOf(tab)));
            builder.AddComponentParameter(50, "OnTerminal", EventCallback.Factory.Create<ResourceTerminal>(this, TerminalOf(tab)));
            // Container listing is passed as a plain Func over the row and is not bound to this
            // tab, unlike the other row actions.
            builder.AddComponentParameter(51, "TerminalContainers", new Func<ResourceSummaryView, Task<IReadOnlyList<string>>>(TerminalContainersAsync));
            builder.AddComponentParameter(52, "OnRowsDrawn", EventCallback.Factory.Create<int>(this, count => TakeTheRowsDrawn(tab, count)));
            // Keying on the tab object makes Blazor keep one ResourceTable instance per tab. It
            // creates a fresh instance when a different tab object is shown, instead of reusing
            // the previous table's component state.
            builder.SetKey(tab);
            builder.CloseComponent();
        }
        else if (shown is OverviewTab overview)
        {
            // The overview, metrics, topology and timeline branches share one shape. The first
            // region is driven by Ticks and RefreshOf, and the second region observes Shown and
            // renders DrawnOf with zero Delay.
            builder.OpenComponent<ObservedRegion<long>>(53);
            builder.AddComponentParameter(54, "State", overview.Ticks);
            builder.AddComponentParameter(55, "Refresh", RefreshOf(overview));
            builder.AddComponentParameter(56, "Interval", UsageInterval);
            builder.AddComponentParameter(57, "ChildContent", NoUsageContent);
            builder.CloseComponent();
            // The second region's type argument is the drawing type, so its State is the tab's
            // current drawing rather than a counter.
            builder.OpenComponent<ObservedRegion<ClusterOverviewDrawing>>(58);
            builder.AddComponentParameter(59, "State", overview.Shown);
            builder.AddComponentParameter(60, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(61, "ChildContent", DrawnOf(overview));
            builder.CloseComponent();
        }
        else if (shown is MetricsTab metrics)
        {
            builder.OpenComponent<ObservedRegion<long>>(62);
            builder.AddComponentParameter(63, "State", metrics.Ticks);
            builder.AddComponentParameter(64, "Refresh", RefreshOf(metrics));
            builder.AddComponentParameter(65, "Interval", UsageInterval);
            builder.AddComponentParameter(66, "ChildContent", NoUsageContent);
            builder.CloseComponent();
            builder.OpenComponent<ObservedRegion<WorkloadMetricsDrawing>>(67);
            builder.AddComponentParameter(68, "State", metrics.Shown);
            builder.AddComponentParameter(69, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(70, "ChildContent", DrawnOf(metrics));
            builder.CloseComponent();
        }
        else if (shown is TopologyTab topology)
        {
            // Topology adds an Active parameter from InView to its tick region, which the overview
            // and metrics tick regions do not set.
            builder.OpenComponent<ObservedRegion<long>>(71);
            builder.AddComponentParameter(72, "State", topology.Ticks);
            builder.AddComponentParameter(73, "Refresh", RefreshOf(topology));
            builder.AddComponentParameter(74, "Interval", UsageInterval);
            builder.AddComponentParameter(75, "Active", topology.InView);
            builder.AddComponentParameter(76, "ChildContent", NoUsageContent);
            builder.CloseComponent();
            builder.OpenComponent<ObservedRegion<ClusterTopologyDrawing>>(77);
            builder.AddComponentParameter(78, "State", topology.Shown);
            builder.AddComponentParameter(79, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(80, "ChildContent", DrawnOf(topology));
            builder.CloseComponent();
        }
        else if (shown is TimelineTab timeline)
        {
            builder.OpenComponent<ObservedRegion<long>>(81);
            builder.AddComponentParameter(82, "State", timeline.Ticks);
            builder.AddComponentParameter(83, "Refresh", RefreshOf(timeline));
            // The timeline ticks at TimelineInterval, while overview, metrics and topology use
            // UsageInterval.
            builder.AddComponentParameter(84, "Interval", TimelineInterval);
            builder.AddComponentParameter(85, "Active", timeline.InView);
            builder.AddComponentParameter(86, "ChildContent", NoUsageContent);
            builder.CloseComponent();
            builder.OpenComponent<ObservedRegion<ClusterTimelineDrawing>>(87);
            builder.AddComponentParameter(88, "State", timeline.Shown);
            builder.AddComponentParameter(89, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(90, "ChildContent", DrawnOf(timeline));
            builder.CloseComponent();
        }
        else if (shown is DashboardTab dashboard)
        {
            // The dashboard's tick region uses DashboardInterval and sets no Active. Its charts go
            // to DashboardBoard rather than a second ObservedRegion.
            builder.OpenComponent<ObservedRegion<long>>(91);
            builder.AddComponentParameter(92, "State", dashboard.Ticks);
            builder.AddComponentParameter(93, "Refresh", RefreshOf(dashboard));
            builder.AddComponentParameter(94, "Interval", DashboardInterval);
            builder.AddComponentParameter(95, "ChildContent", NoUsageContent);
            builder.CloseComponent();
            builder.OpenComponent<DashboardBoard>(96);
            builder.AddComponentParameter(97, "Dashboard", dashboard.Dashboard);
            builder.AddComponentParameter(98, "Charts", dashboard.Shown);
            builder.AddComponentParameter(99, "Sources", dashboard.Sources);
            // Source, search, window, refresh and move actions run through Within with the
            // dashboard as the first argument.
            builder.AddComponentParameter(100, "SourceChanged", EventCallback.Factory.Create<MetricsSourceView>(this, source => Within(dashboard, () => ChooseTheSourceAsync(dashboard, source))));
            builder.AddComponentParameter(101, "OnSearchAgain", EventCallback.Factory.Create(this, () => Within(dashboard, () => SearchThePrometheusAsync(dashboard))));
            builder.AddComponentParameter(102, "Window", dashboard.Window);
            builder.AddComponentParameter(103, "WindowChanged", EventCallback.Factory.Create<UsageWindow>(this, window => Within(dashboard, () => ChooseTheWindow(dashboard, window))));
            // Series toggling is the one dashboard action passed ClusterScreen.Regions.None
            // instead of the dashboard.
            builder.AddComponentParameter(104, "OnSeriesToggle", EventCallback.Factory.Create<string>(this, key => Within(ClusterScreen.Regions.None, () => ToggleTheSeriesAsync(dashboard, key))));
            builder.AddComponentParameter(105, "OnRefresh", EventCallback.Factory.Create(this, () => Within(dashboard, () => ReadTheChartsNow(dashboard))));
            // Adding, editing and removing charts call their Ask methods directly, without Within.
            builder.AddComponentParameter(106, "OnAddChart", EventCallback.Factory.Create(this, () => AskForAChart(dashboard)));
            builder.AddComponentParameter(107, "OnEditChart", EventCallback.Factory.Create<DashboardChartView>(this, chart => AskToEdit(dashboard, chart)));
            // The move callback takes a named tuple and passes its Chart and Move fields on
            // separately.
            builder.AddComponentParameter(108, "OnMoveChart", EventCallback.Factory.Create<(DashboardChartView Chart, DashboardChartMove Move)>(this, moved => Within(dashboard, () => MoveTheChartAsync(dashboard, moved.Chart, moved.Move))));
            builder.AddComponentParameter(109, "OnRemoveChart", EventCallback.Factory.Create<DashboardChartView>(this, chart => AskToRemove(dashboard, chart)));
            // Keying on the dashboard object gives each dashboard tab its own DashboardBoard
            // instance.
            builder.SetKey(dashboard);
            builder.CloseComponent();
        }
        else if (shown is ManifestTab manifest)
        {
            builder.AddContent(110, SplashOf(manifest));
            builder.OpenComponent<ManifestEditor>(111);
            builder.AddComponentParameter(112, "Yaml", manifest.Shown);
            builder.AddComponentParameter(113, "YamlChanged", EventCallback.Factory.Create<string>(this, text => Edit(manifest, text)));
            builder.AddComponentParameter(114, "Version", manifest.Version);
            builder.AddComponentParameter(115, "Unencodable", manifest.Unencodable);
            builder.AddComponentParameter(116, "UnencodableChanged", EventCallback.Factory.Create<string>(this, text => EditUnencodable(manifest, text)));
            builder.AddComponentParameter(117, "Label", LabelOf(manifest));
            builder.AddComponentParameter(118, "Hint", HintOf(manifest));
            // A document count is shown only for a new manifest holding more than one document.
            // For example, IsNew true with Documents 3 gives 3. IsNew true with Documents 1 gives
            // null, and an existing manifest always gives null.
            builder.AddComponentParameter(119, "HintCount", manifest is { IsNew: true, Documents: > 1 } ? manifest.Documents : (int?)null);
            builder.AddComponentParameter(120, "Folded", FoldedOf(manifest));
            builder.AddComponentParameter(121, "Marks", manifest.Marks);
            builder.AddComponentParameter(122, "Selection", manifest.Selection);
            builder.AddComponentParameter(123, "Decodable", IsASecret(manifest));
            builder.AddComponentParameter(124, "Loading", manifest.Loading);
            builder.AddComponentParameter(125, "Slow", manifest.Slow);
            // The editor's Modified flag is fed from manifest.Applicable.
            builder.AddComponentParameter(126, "Modified", manifest.Applicable);
            builder.AddComponentParameter(127, "Applying", manifest.Applying);
            builder.AddComponentParameter(128, "Notice", NoticeOf(manifest));
            // Reload is offered only for manifests that are not new, and new manifests pass
            // default.
            builder.AddComponentParameter(129, "OnReload", !manifest.IsNew ? EventCallback.Factory.Create(this, () => Read(manifest)) : default);
            builder.AddComponentParameter(130, "OnApply", EventCallback.Factory.Create(this, () => ApplyAsync(manifest)));
            // Compare is withheld under exactly the condition that gives HintCount a value, a new
            // manifest with more than one document, and is offered in all other cases.
            builder.AddComponentParameter(131, "OnCompare", !(manifest is { IsNew: true, Documents: > 1 }) ? EventCallback.Factory.Create(this, () => CompareAsync(manifest)) : default);
            // Delete follows reload and is given only to manifests that are not new.
            builder.AddComponentParameter(132, "OnDelete", !manifest.IsNew ? EventCallback.Factory.Create(this, () => AskToDeleteAsync(manifest)) : default);
            builder.AddComponentParameter(133, "OnMetrics", EventCallback.Factory.Create(this, MetricsOf(manifest)));
            // Validation, field description and completion are passed as method groups over the
            // editor's text and positions. They are not bound to this manifest tab.
            builder.AddComponentParameter(134, "Validate", new Func<string, CancellationToken, Task<IReadOnlyList<ManifestProblem>>>(ValidateAsync));
            builder.AddComponentParameter(135, "Describe", new Func<string, int, int, CancellationToken, Task<ManifestFieldDocumentation>>(DescribeAsync));
            builder.AddComponentParameter(136, "Complete", new Func<string, int, int, CancellationToken, Task<ManifestCompletion>>(CompleteAsync));
            // Keying on the manifest tab gives each manifest its own ManifestEditor instance, so
            // switching manifests within a group does not reuse the previous editor.
            builder.SetKey(manifest);
            // The group parameter is used only here. The captured editor is stored at
            // _manifests[group], replacing any editor previously held for that group.
            builder.AddComponentReferenceCapture(137, editor => _manifests[group] = (ManifestEditor)editor);
            builder.CloseComponent();
        }
    };
}
