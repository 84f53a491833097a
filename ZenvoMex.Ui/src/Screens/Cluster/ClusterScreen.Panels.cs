/*
 * Builds the Blazor render fragments that draw the cluster screen's editor panels and wires each
 * panel's child component events back to screen methods. Each panel is emitted as a div holding an
 * ObservedRegion<long> keyed by its tab, whose child content comes from a fragment cached per
 * (tab, group) pair in _panels. Overview, metrics, topology and timeline tabs store their drawing
 * fragment in their own Content property on first use, so a tab keeps one fragment instance for
 * its lifetime. Every event callback closes over the tab it was built for, and many of them run
 * their handler through Within(Regions.None, ...).
 */
using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Timeline;
using ZenvoMex.Ui.Components.Topology;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using UsageWindow = ZenvoMex.Contracts.Metrics.UsageWindow;

namespace ZenvoMex.Ui.Screens.Cluster
{
    public sealed partial class ClusterScreen
    {
        /// <summary>
        /// Produces a fragment that decides, at render time, whether the panel appears at all; the
        /// hidden check is read when the fragment runs, not when PanelOf is called.
        /// </summary>
        RenderFragment PanelOf(EditorPanel<ClusterTab> panel, WindowArrangement arranged)
        {
            return builder =>
            {
                // A hidden panel normally emits nothing, which removes its whole subtree, but
                // resource, topology and timeline tabs are still emitted while hidden, so their
                // components stay in the tree.
                if (!panel.Hidden || panel.Tab is ResourceTab or TopologyTab or TimelineTab)
                {
                    // Sequence numbers are fixed literals because Blazor's diff matches frames by
                    // their position in source; reusing or computing them would confuse the diff.
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "cluster-panel");
                    builder.AddAttribute(2, "b-soy7jtaw7q");
                    builder.OpenComponent<ObservedRegion<long>>(3);
                    // The region receives the tab's Drawn value as its state, while the child
                    // content is a RenderFragment<long> whose argument the cached fragment
                    // ignores.
                    builder.AddComponentParameter(4, "State", panel.Tab.Drawn);
                    builder.AddComponentParameter(5, "Delay", TimeSpan.Zero);
                    builder.AddComponentParameter(6, "ChildContent", DrawnOf(panel.Tab, panel.Group, arranged));
                    // Keying on the tab makes Blazor match this component to the same tab across
                    // renders, so reordering or regrouping panels moves the component instead of
                    // rebinding it to a different tab.
                    builder.SetKey(panel.Tab);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            };
        }

        /// <summary>
        /// Returns one fragment instance per (tab, group) pair, so repeated renders hand the region
        /// the same delegate.
        /// </summary>
        RenderFragment<long> DrawnOf(ClusterTab tab, int group, WindowArrangement arranged)
        {
            if (!_panels.TryGetValue((tab, group), out var drawn))
            {
                // The cached lambda captures the arrangement given on the first call for this key;
                // later calls with another arrangement still return this first fragment.
                drawn = _ => TabOf(tab, group, arranged);
                _panels[(tab, group)] = drawn;
            }
            return drawn;
        }

        /// <summary>
        /// ??= builds the fragment only when the tab's Content is null, so each overview tab gets
        /// exactly one fragment, stored on the tab itself.
        /// </summary>
        RenderFragment<ClusterOverviewDrawing> DrawnOf(OverviewTab overview) =>
            overview.Content ??= drawing => OverviewOf(overview, drawing);

        RenderFragment OverviewOf(OverviewTab overview, ClusterOverviewDrawing drawing) => builder =>
        {
            // The splash content is added ahead of the component, so it renders before the
            // overview in the same parent.
            builder.AddContent(0, SplashOf(overview));
            builder.OpenComponent<ClusterOverview>(1);
            builder.AddComponentParameter(2, "Drawing", drawing);
            // Handlers are created with this component as receiver, and each wraps its async work
            // in Within(Regions.None, ...) with the overview tab captured by the closure.
            builder.AddComponentParameter(3, "SourceChanged",
                EventCallback.Factory.Create<MetricsSourceView>(this, source => Within(Regions.None, () => ChooseTheSourceAsync(overview, source))));
            builder.AddComponentParameter(4, "OnSearchAgain",
                EventCallback.Factory.Create(this, () => Within(Regions.None, () => SearchThePrometheusAsync(overview))));
            builder.AddComponentParameter(5, "WindowChanged",
                EventCallback.Factory.Create<UsageWindow>(this, window => Within(Regions.None, () => ChooseTheWindowAsync(overview, window))));
            builder.AddComponentParameter(6, "OnSeriesToggle",
                EventCallback.Factory.Create<string>(this, key => Within(Regions.None, () => ToggleTheSeriesAsync(overview, key))));
            builder.AddComponentParameter(7, "ShowsEventsChanged",
                EventCallback.Factory.Create<bool>(this, shows => Within(Regions.None, () => ShowTheEventsAsync(overview, shows))));
            builder.AddComponentParameter(8, "SortChanged",
                EventCallback.Factory.Create<TableSort>(this, sort => Within(Regions.None, () => OrderTheNodesAsync(overview, sort))));
            builder.AddComponentParameter(9, "OnRefresh",
                EventCallback.Factory.Create(this, () =>
                {
                    // Both steps share one Within call, and the overview is read before
                    // AnalyzeAgain runs.
                    Within(Regions.None, () =>
                    {
                        ReadTheOverviewNow(overview);
                        AnalyzeAgain();
                    });
                }));
            // The open actions below are passed straight through without a Within wrapper.
            builder.AddComponentParameter(10, "OnOpenAnalysis", EventCallback.Factory.Create(this, OpenTheAnalysis));
            builder.AddComponentParameter(11, "OnOpenRecommendations", EventCallback.Factory.Create(this, OpenTheRecommendationsAsync));
            builder.AddComponentParameter(12, "OnOpenNode",
                EventCallback.Factory.Create<NodeOverviewView>(this, node => { OpenTheNode(overview, node); }));
            builder.AddComponentParameter(13, "OnOpenWarnings", EventCallback.Factory.Create(this, OpenTheWarnings));
            // Keying by the tab keeps the ClusterOverview instance tied to this overview across
            // re-renders.
            builder.SetKey(overview);
            builder.CloseComponent();
        };

        /// <summary>
        /// Same once-per-tab caching as the overview: the fragment is stored on the metrics tab's
        /// Content.
        /// </summary>
        RenderFragment<WorkloadMetricsDrawing> DrawnOf(MetricsTab metrics) =>
            metrics.Content ??= drawing => MetricsOf(metrics, drawing);

        RenderFragment MetricsOf(MetricsTab metrics, WorkloadMetricsDrawing drawing) => builder =>
        {
            builder.AddContent(0, SplashOf(metrics));
            builder.OpenComponent<WorkloadMetrics>(1);
            // The workload comes from the tab, so every render of this fragment shows the tab's
            // current workload value.
            builder.AddComponentParameter(2, "Workload", metrics.Workload);
            builder.AddComponentParameter(3, "Drawing", drawing);
            builder.AddComponentParameter(4, "SourceChanged",
                EventCallback.Factory.Create<MetricsSourceView>(this, source => Within(Regions.None, () => ChooseTheSourceAsync(metrics, source))));
            builder.AddComponentParameter(5, "OnSearchAgain",
                EventCallback.Factory.Create(this, () => Within(Regions.None, () => SearchThePrometheusAsync(metrics))));
            builder.AddComponentParameter(6, "WindowChanged",
                EventCallback.Factory.Create<UsageWindow>(this, window => Within(Regions.None, () => ChooseTheWindowAsync(metrics, window))));
            builder.AddComponentParameter(7, "OnSeriesToggle",
                EventCallback.Factory.Create<string>(this, key => Within(Regions.None, () => ToggleTheSeriesAsync(metrics, key))));
            builder.AddComponentParameter(8, "ShowsEventsChanged",
                EventCallback.Factory.Create<bool>(this, shows => Within(Regions.None, () => ShowTheEventsAsync(metrics, shows))));
            builder.AddComponentParameter(9, "OnEventSelect",
                EventCallback.Factory.Create<TimelineEntryView>(this, entry => { OpenTheTimelineOf(entry); }));
            builder.AddComponentParameter(10, "OnRefresh",
                EventCallback.Factory.Create(this, () =>
                {
                    // Refresh only rereads this tab's metrics; unlike the overview refresh it does
                    // not call AnalyzeAgain.
                    Within(Regions.None, () => { ReadTheMetricsNow(metrics); });
                }));
            builder.AddComponentParameter(11, "OnOpenManifest",
                EventCallback.Factory.Create(this, () => { OpenTheManifest(metrics); }));
            builder.AddComponentParameter(12, "OnApplyRecommendation",
                EventCallback.Factory.Create<IReadOnlyList<RecommendationView>>(this, containers => ApplyTheRecommendationsAsync(metrics, containers)));
            builder.SetKey(metrics);
            builder.CloseComponent();
        };

        /// <summary>
        /// Caches the topology fragment on the tab's Content on first use, the same way as the
        /// other tabs.
        /// </summary>
        RenderFragment<ClusterTopologyDrawing> DrawnOf(TopologyTab topology) =>
            topology.Content ??= drawing => TopologyOf(topology, drawing);

        RenderFragment TopologyOf(TopologyTab topology, ClusterTopologyDrawing drawing) => builder =>
        {
            builder.AddContent(0, SplashOf(topology));
            builder.OpenComponent<ClusterTopology>(1);
            builder.AddComponentParameter(2, "Label", LabelOf(topology));
            builder.AddComponentParameter(3, "Drawing", drawing);
            builder.AddComponentParameter(4, "OptionsChanged",
                EventCallback.Factory.Create<TopologyOptions>(this, options => Within(Regions.None, () => ShowInTheTopologyAsync(topology, options))));
            builder.AddComponentParameter(5, "DirectionChanged",
                EventCallback.Factory.Create<GraphDirection>(this, direction => Within(Regions.None, () => LayTheTopologyAsync(topology, direction))));
            builder.AddComponentParameter(6, "SelectedChanged",
                EventCallback.Factory.Create<string>(this, id => Within(Regions.None, () => SelectInTheTopologyAsync(topology, id))));
            // Search and SearchChanged form a two-way pair: the component shows topology.Search
            // and writes typed text back into the same property.
            builder.AddComponentParameter(7, "Search", topology.Search);
            builder.AddComponentParameter(8, "SearchChanged",
                EventCallback.Factory.Create<string>(this, text =>
                {
                    // The new text is assigned inside Within; the tab is then read again the next
                    // time this fragment renders.
                    Within(Regions.None, () => { topology.Search = text; });
                }));
            builder.AddComponentParameter(9, "OnRefresh",
                EventCallback.Factory.Create(this, () => Within(Regions.None, () => ReadTheTopologyNowAsync(topology, true))));
            // The resource-open handlers are passed as method groups and take the
            // TopologyResourceView the component raises.
            builder.AddComponentParameter(10, "OnOpenManifest", EventCallback.Factory.Create<TopologyResourceView>(this, OpenTheManifestOf));
            builder.AddComponentParameter(11, "OnOpenMetrics", EventCallback.Factory.Create<TopologyResourceView>(this, OpenTheMetricsOf));
            builder.AddComponentParameter(12, "OnOpenLog", EventCallback.Factory.Create<TopologyResourceView>(this, OpenTheLogOf));
            builder.AddComponentParameter(13, "OnOpenTopology",
                EventCallback.Factory.Create<TopologyResourceView>(this, resource => { OpenTopology(resource); }));
            builder.AddComponentParameter(14, "OnOpenTimeline",
                EventCallback.Factory.Create<TopologyResourceView>(this, resource => { OpenTheTimelineOf(resource); }));
            builder.AddComponentParameter(15, "OnFinding", EventCallback.Factory.Create<FindingView>(this, RevealTheFindingAsync));
            builder.SetKey(topology);
            builder.CloseComponent();
        };

        /// <summary>
        /// Timeline tabs follow the same pattern, storing their fragment on Content the first time
        /// it is needed.
        /// </summary>
        RenderFragment<ClusterTimelineDrawing> DrawnOf(TimelineTab timeline) =>
            timeline.Content ??= drawing => TimelineOf(timeline, drawing);
    }
}
