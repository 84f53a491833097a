/*
 * Lists the screen's regions as bit flags and reads a timeline tab for a cluster context. The read
 * stamps the tab with its namespace and time, queries with the tab's filters, and may probe once
 * more without them. It hands the result over only while the tab's context is unchanged.
 */
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Timeline;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen
{
    /// <summary>
    /// Each region is one bit, so sets combine with OR. OfTheSession is All without the log and
    /// terminal regions.
    /// </summary>
    [Flags]
    private enum Regions
    {
        None = 0,
        Top = 1,
        Banner = 2,
        Center = 4,
        Status = 8,
        Overlays = 16,
        Tree = 32,
        LogTabs = 64,
        Log = 128,
        TerminalTabs = 256,
        Terminals = 512,
        Analysis = 1024,
        Tabs = 2048,
        OfTheSession = Top | Banner | Center | Status | Overlays | Tree | Analysis | Tabs,
        All = Top | Banner | Center | Status | Overlays | Tree | LogTabs | Log | TerminalTabs | Terminals | Analysis | Tabs,
    }

    /// <summary>Reads a timeline and hands it to the tab.</summary>
    private async Task<bool> ReadTheTimelineAsync(TimelineTab tab, string context, CancellationToken cancellationToken)
    {
        var read = tab.NextReading();
        var now = Time.GetUtcNow();
        var space = SpaceOf(tab);
        var filters = tab.Filters;
        // Following, or having no end, reads up to now; otherwise the window ends at the tab's
        // end.
        var to = tab.Following || tab.End is not { } end ? now : end;
        var query = new Application.Timeline.GetTimeline
        {
            Context = context,
            Namespace = space,
            From = to - ClusterOverview.SpanOf(tab.Window),
            To = to,
            Resources = tab.Focus is not null ? [tab.Focus] : [],
        };
        tab.ReadNamespace = space;
        tab.ReadAt = now;

        var timeline = await Dispatcher.QueryAsync(
            query with
            {
                Severities = filters.Severities,
                Kinds = filters.Kinds,
                Text = filters.Text,
                Limit = filters.ShowsNoKind ? 0 : null,
            },
            cancellationToken);
        // An empty filtered read under narrowing filters asks for one unfiltered entry, so Any
        // tells whether the window holds anything at all.
        var any = timeline.Entries.Count > 0
            || !filters.ShowsEverything
                && (await Dispatcher.QueryAsync(query with { Limit = 1 }, cancellationToken)).Entries.Count > 0;
        // The context can change across the awaits, so a stale read is dropped and returns false.
        return tab.ReadContext == context && tab.Take(read, known => known with
        {
            Timeline = timeline,
            To = to,
            Now = now,
            Any = any,
        });
    }
}
