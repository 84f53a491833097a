using System.Globalization;

using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Inputs;

using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Topology;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>The cluster timeline. Its field, window and filters are given to it and asked of nothing; every one of that is asked of whoever owns it.</summary>
public sealed partial class ClusterTimeline : ComponentBase, IAsyncDisposable
{
    /// <summary>The icon it is shown with.</summary>
    public const string TheIcon = "general/history";

    /// <summary>How long typing rests before the filter is asked for.</summary>
    public static readonly TimeSpan FilterPause = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Used both as the Virtualize item size and as the row height passed to the script's reveal.
    /// Both must match the row height the stylesheet draws.
    /// </summary>
    private const float TheRowHeight = 24f;

    private const int TheOverscan = 8;

    private const int TheLeastHeight = 120;

    private const int TheFirstHeight = 260;

    private const int TheLeastWidth = 240;

    private const int TheFirstWidth = 320;

    private const int TheUnmeasured = 1200;

    private const string ManifestKey = "manifest";

    private const string MetricsKey = "metrics";

    private const string LogKey = "log";

    private const string TopologyKey = "topology";

    private const string TimelineKey = "timeline";

    private const string SeverityGroup = "severity";

    private const string EverythingKey = "everything";

    private const string WarningsKey = "warnings";

    private static readonly string[] Columns = ["when", "kind", "reason", "object", "message"];

    /// <summary>
    /// Unique per instance, so row and region ids never collide when two timelines are on one page.
    /// </summary>
    private readonly string _id = $"cluster-timeline-{Guid.NewGuid():N}";

    private readonly ObservedState<string?> _typed = new();

    private RenderFragment<string> _field = null!;

    private IReadOnlyList<SegmentedOption> _windows = [];

    private SpacedAsk<string> _filter = null!;

    private string? _given;

    private int[] _places = [];

    /// <summary>
    /// Cached popup content, valid only for the filters instance in _showingOf.
    /// </summary>
    private (string Label, string Severity, int Shown, int Groups, IReadOnlyList<PopupCell> Cells) _showing;
    private TimelineFilters? _showingOf;

    private ClusterTimelineDrawing _drawn = null!;

    private string _label = null!;

    private bool _moved;

    /// <summary>
    /// Stands in until the frame reports its size, so the splitter limits have a usable maximum
    /// from the first render. With 1200 the lanes may grow to 1200 − 120 = 1080.
    /// </summary>
    private int _height = TheUnmeasured;

    private int _width = TheUnmeasured;

    private ElementReference _table;

    private IJSObjectReference? _module;

    private bool _kept;

    private bool _reveal;

    private bool _disposed;

    private int? _lanes;

    private int? _detail;

    /// <summary>Who it is for, and what it is of: "The cluster du-156". Given, so a timeline never carries a cluster.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The timeline drawn: its window, things and entries, and its filters and sort, which are the caller's.</summary>
    [Parameter, EditorRequired] public required ClusterTimelineDrawing Drawing { get; set; }

    /// <summary>A window chosen; the caller ends the reading that window shows and opens another.</summary>
    [Parameter] public EventCallback<UsageWindow> WindowChanged { get; set; }

    /// <summary>Following chosen or dropped; following is the caller's, and a refresh moves only a timeline that is following.</summary>
    [Parameter] public EventCallback<bool> FollowingChanged { get; set; }

    /// <summary>Earlier chosen; the page owns that navigation and hands back the timeline with its window ended.</summary>
    [Parameter] public EventCallback OnPrevious { get; set; }

    /// <summary>Later chosen, past the newest point of it; the page owns that navigation.</summary>
    [Parameter] public EventCallback OnNext { get; set; }

    /// <summary>Filters typed or chosen; the caller decides and hands back a <see cref="TimelineFilters"/>. Entries are filtered where read, never where drawn.</summary>
    [Parameter] public EventCallback<TimelineFilters> FiltersChanged { get; set; }

    /// <summary>The table's sort column and direction chosen; nothing in it sorted.</summary>
    [Parameter] public EventCallback<TableSort> SortChanged { get; set; }

    /// <summary>Back and forth in the rows; nothing in it went anywhere.</summary>
    [Parameter] public EventCallback<string> SelectedChanged { get; set; }

    /// <summary>One row's object opened straight away; the page goes to that object's manifest scrolled to that moment of it.</summary>
    [Parameter] public EventCallback<TimelineResourceView> OnOpenManifest { get; set; }

    /// <summary>One row's object's metrics opened; the page owns that navigation too.</summary>
    [Parameter] public EventCallback<TimelineResourceView> OnOpenMetrics { get; set; }

    /// <summary>One row's object's log opened; the page owns that navigation too.</summary>
    [Parameter] public EventCallback<TimelineResourceView> OnOpenLog { get; set; }

    /// <summary>One row's object's spot in the topology opened; the page owns that navigation too.</summary>
    [Parameter] public EventCallback<TimelineResourceView> OnOpenTopology { get; set; }

    /// <summary>One row's object's own timeline opened; the page owns that navigation too.</summary>
    [Parameter] public EventCallback<TimelineResourceView> OnOpenTimeline { get; set; }

    [Inject] private IStringLocalizer<ClusterTimeline> Text { get; set; } = null!;

    [Inject] private TimeProvider Clock { get; set; } = null!;

    [Inject] private TableKeyboard TableKeys { get; set; } = null!;

    [Inject] private IJSRuntime Scripts { get; set; } = null!;

    /// <summary>Renders since this instance began: beginning and re-parametered ones.</summary>
    internal int Renders { get; private set; } = 1;

    /// The id of the lanes region the splitter controls.
    private string LanesId => _id + "-lanes";

    /// The id of the detail region the splitter controls.
    private string DetailId => _id + "-detail";

    /// The pane widths for the frame's inner grid, which owns the motion.
    private string BodyStyle => $"--cluster-timeline-lanes-height: {LanesShown}px; --cluster-timeline-detail-width: {DetailShown}px";

    /// The lanes' height, defaulted, followed while the window is bigger, and kept past it.
    private int LanesShown => LanesLimits.Clamp(_lanes ?? TheFirstHeight);

    /// <summary>
    /// Keeps at least 120px on each side of the splitter. A 600px frame lets the lanes range from
    /// 120 to 480.
    /// </summary>
    private SplitterLimits LanesLimits => new() { Minimum = TheLeastHeight, Maximum = _height - TheLeastHeight, Default = TheFirstHeight };

    /// The detail column's width, defaulted, followed while the window is bigger, and kept past it.
    private int DetailShown => DetailLimits.Clamp(_detail ?? TheFirstWidth);

    private SplitterLimits DetailLimits => new() { Minimum = TheLeastWidth, Maximum = _width - TheLeastWidth, Default = TheFirstWidth };

    /// <summary>How old the history is, in words; absent when the cluster has not been watched yet.</summary>
    private LocalizedString CoverageText => Drawing.Since is { } since
        ? Text["Timeline_Coverage", TimeZoneInfo.ConvertTime(since, Clock.LocalTimeZone).ToString(Text["Timeline_SinceFormat"], CultureInfo.CurrentCulture)]
        : Text["Timeline_CoverageNone"];

    /// <summary>How much of this timeline is showing in words, which is what the popup's button still says with no filter on and all of them off again.</summary>
    private (string Label, string Severity, int Shown, int Groups, IReadOnlyList<PopupCell> Cells) Showing
    {
        get
        {
            var filters = Drawing.Filters;
            // The cache is keyed by reference, not by value. A new TimelineFilters with the same
            // values still rebuilds, and mutating the old instance in place would never rebuild.
            if (ReferenceEquals(filters, _showingOf))
            {
                return _showing;
            }

            var severity = filters.WarningsOnly ? WarningsKey : EverythingKey;
            var word = filters.WarningsOnly ? Text["Timeline_WarningsAndErrors"] : Text["Timeline_Everything"];
            var groups = GroupsOf(filters);
            var shown = filters.KindsShown;
            // When every kind is shown, the button says only the severity word. Otherwise it says,
            // for example, "Everything, 3 of 7".
            var label = shown == groups.Length
                ? word
                : Text["Timeline_ShownGroups", word, shown, groups.Length];
            var cells = new List<PopupCell>
            {
                new PopupLine { Key = EverythingKey, Label = Text["Timeline_Everything"], Checked = !filters.WarningsOnly, Group = SeverityGroup },
                new PopupLine { Key = WarningsKey, Label = Text["Timeline_WarningsAndErrors"], Checked = filters.WarningsOnly, Group = SeverityGroup },
                new PopupSeparator(),
                new PopupHeader { Text = Text["Timeline_Kinds"] },
            };
            cells.AddRange(groups.Select(group => (PopupCell)new PopupLine { Key = group.Key, Label = group.Group, Checked = group.Checked }));
            // The list is copied into a fresh read-only collection, so the popup never sees the
            // builder list.
            IReadOnlyList<PopupCell> theCells = [.. cells];
            _showingOf = filters;
            _showing = (label, severity, shown, groups.Length, theCells);
            return _showing;
        }
    }

    /// <summary>The places of the rows, counted once for the virtualiser.</summary>
    private int[] Places
    {
        get
        {
            var count = Drawing.Listed.Length;
            if (_places.Length != count)
            {
                // The places are just 0..count-1, so they only need rebuilding when the count
                // changes. Keeping the same array lets Virtualize see unchanged items between
                // drawings.
                _places = Enumerable.Range(0, count).ToArray();
            }

            return _places;
        }
    }

    /// The id of the chosen row, which a GridBox finds by.
    private string? ActiveRow => Drawing.Selected is { } key && Drawing.PlaceOf(key) >= 0 ? RowId(key) : null;

    protected override void OnInitialized()
    {
        // The method group is turned into a delegate once, so ObservedRegion gets the same
        // fragment instance on every render.
        _field = FieldOf;
        _windows =
        [
            .. Enum.GetValues<UsageWindow>().Select(window => new SegmentedOption
            {
                Value = window.ToString(),
                Label = WindowLabelOf(window),
            }),
        ];
        // Callbacks from the pause timer are marshalled back onto the renderer through
        // InvokeAsync.
        _filter = new SpacedAsk<string>(Clock, FilterPause, InvokeAsync, text => TellTheFilterAsync(text));
        // Seeds the ShouldRender comparison, so the first parameter pass counts as unchanged.
        _drawn = Drawing;
        _label = Label;
    }

    protected override void OnParametersSet()
    {
        ArgumentNullException.ThrowIfNull(Drawing);

        var given = Drawing.Filters.Text;
        if (!string.Equals(given, _given, StringComparison.Ordinal))
        {
            _given = given;

            // Catching up to what was typed after asking is the caller's answer and not news.
            if (_filter is not { Pending: true })
            {
                _typed.Set(given);
            }
        }
    }

    /// <summary>Skips the renders an open popup makes for nothing, which in a busy cluster are most of them.</summary>
    protected override bool ShouldRender()
    {
        // A render happens only when a splitter or measure moved, the caller handed a different
        // Drawing instance, or the label changed. Changes inside the same Drawing instance are
        // never drawn.
        if (!_moved && ReferenceEquals(Drawing, _drawn) && string.Equals(Label, _label, StringComparison.Ordinal))
        {
            return false;
        }

        _drawn = Drawing;
        _label = Label;
        _moved = false;
        // Renders counts only the renders that actually happened.
        Renders++;
        return true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The table, and with it _table, only exists once the drawing has been read. Before that
        // there is nothing to hand the script, and after disposal nothing to call.
        if (!Drawing.Read || _disposed)
        {
            return;
        }

        try
        {
            _module ??= await Scripts.InvokeAsync<IJSObjectReference>("import", ClusterOverview.Script);

            // The table is handed to the script once per instance. DisposeAsync releases it.
            if (!_kept)
            {
                _kept = true;
                await _module.InvokeVoidAsync("keep", _table);
            }

            if (_reveal)
            {
                // Cleared before the call, so a failed or disconnected call does not reveal again
                // on the next render.
                _reveal = false;
                await _module.InvokeVoidAsync("reveal", _table, Drawing.PlaceOf(Drawing.Selected), TheRowHeight);
            }
        }
        catch (JSDisconnectedException)
        {
            // Shutting down; the module goes with the circuit and there is no table left to serve.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Set first, so an after-render still in flight stops touching the module being released.
        _disposed = true;
        _filter?.Dispose();
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("release", _table);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // Shutting down; the module goes with the circuit that serves it.
        }

        _module = null;
    }

    /// <summary>Something that took time, which gets a duration and an end rather than a time and an occurrence count.</summary>
    private static bool IsInterval(TimelineEntryView entry) =>
        entry.Kind is TimelineEntryKind.PodPending or TimelineEntryKind.NodeCondition;

    /// <summary>A trouble's glyph; an entry that is no trouble gets none.</summary>
    private static string? GlyphOf(TimelineSeverity severity) => severity switch
    {
        TimelineSeverity.Warning => "status/warning",
        TimelineSeverity.Error => "status/error",
        _ => null,
    };

    private string SeverityOf(TimelineSeverity severity) =>
        severity == TimelineSeverity.Error ? Text["Timeline_Error"] : Text["Timeline_Warning"];

    /// <summary>One window as a person reads it; the wire's name is for code.</summary>
    private string WindowLabelOf(UsageWindow window) => window switch
    {
        UsageWindow.SixHours => Text["Timeline_Window_SixHours"],
        UsageWindow.OneDay => Text["Timeline_Window_OneDay"],
        UsageWindow.SevenDays => Text["Timeline_Window_SevenDays"],
        _ => Text["Timeline_Window_OneHour"],
    };

    /// <summary>One column's word for a person, which is a localized resource's value rather than the word it was keyed by.</summary>
    private string ColumnLabelOf(string column) => column switch
    {
        "kind" => Text["Timeline_Column_Kind"],
        "reason" => Text["Timeline_Column_Reason"],
        "object" => Text["Timeline_Column_Object"],
        "message" => Text["Timeline_Column_Message"],
        _ => Text["Timeline_Column_When"],
    };

    /// <summary>The kinds the popup ticks, each with its word and whether it is shown.</summary>
    private (string Key, string Group, bool Checked)[] GroupsOf(TimelineFilters filters) =>
    [
        ("Events", Text["Timeline_Group_Events"], filters.Events),
        ("Rollouts", Text["Timeline_Group_Rollouts"], filters.Rollouts),
        ("Restarts", Text["Timeline_Group_Restarts"], filters.Restarts),
        ("Scales", Text["Timeline_Group_Scales"], filters.Scales),
        ("Pods", Text["Timeline_Group_Pods"], filters.Pods),
        ("Nodes", Text["Timeline_Group_Nodes"], filters.Nodes),
        ("Jobs", Text["Timeline_Group_Jobs"], filters.Jobs),
    ];

    /// <summary>A moment as the person reads time, in their locale and zone.</summary>
    private string WhenOf(DateTimeOffset at) =>
        TimeZoneInfo.ConvertTime(at, Clock.LocalTimeZone).ToString(Text["Timeline_WhenFormat"], CultureInfo.CurrentCulture);

    /// <summary>Something that has taken this long, up to the two most significant units — "2 days 4 hours", "41 minutes 7 seconds", "11 seconds".</summary>
    private string DurationOf(TimeSpan lasted)
    {
        // Leading zero units are skipped and two units are taken, then zeros inside those two are
        // dropped. 1d 1h 1m 1s gives "1 day 1 hour". 2d 0h 5m gives only "2 days", because minutes
        // fall outside the two units taken.
        var parts = new (int Amount, string Word)[]
        {
            (lasted.Days, Text["Timeline_Days", lasted.Days]),
            (lasted.Hours, Text["Timeline_Hours", lasted.Hours]),
            (lasted.Minutes, Text["Timeline_Minutes", lasted.Minutes]),
            (lasted.Seconds, Text["Timeline_Seconds", lasted.Seconds]),
        }.SkipWhile(part => part.Amount <= 0).Take(2).Where(part => part.Amount > 0).Select(part => part.Word).ToArray();

        // A zero or negative span shows as "0 seconds" rather than nothing.
        return parts.Length == 0 ? Text["Timeline_Seconds", 0] : string.Join(' ', parts);
    }

    /// <summary>A row's element id, which is how <c>aria-activedescendant</c> finds it without the host reconciling rows one by one.</summary>
    private string RowId(string key) => $"{_id}-{key}";

    /// <summary>The things a row's object opens to; its metrics, log and topology only for the kinds that have them.</summary>
    private List<(string Key, string Word)> ActionsOf(TimelineResourceView resource)
    {
        // The manifest is always first and the object's own timeline always last. The other three
        // actions depend on the kind.
        var actions = new List<(string Key, string Word)> { (ManifestKey, Text["Timeline_OpenManifest"]) };
        if (ClusterTopology.TheKindsOfMetrics.Contains(resource.Kind))
        {
            actions.Add((MetricsKey, Text["Timeline_OpenMetrics"]));
        }

        if (ClusterTopology.TheKindsOfLogs.Contains(resource.Kind))
        {
            actions.Add((LogKey, Text["Timeline_OpenLog"]));
        }

        if (ClusterTopology.Kinds.Contains(resource.Kind))
        {
            actions.Add((TopologyKey, Text["Timeline_OpenTopology"]));
        }

        actions.Add((TimelineKey, Text["Timeline_OpenTimeline"]));
        return actions;
    }

    /// <summary>That choice's own handler: the object's manifest opens by default, and the rest of them by name.</summary>
    private Task DoAsync(TimelineResourceView resource, string key) => key switch
    {
        MetricsKey => OnOpenMetrics.InvokeAsync(resource),
        LogKey => OnOpenLog.InvokeAsync(resource),
        TopologyKey => OnOpenTopology.InvokeAsync(resource),
        TimelineKey => OnOpenTimeline.InvokeAsync(resource),
        _ => OnOpenManifest.InvokeAsync(resource),
    };

    /// <summary>A row's object opened on its moment, which a double click asks by name.</summary>
    private Task OpenManifestOfAsync(string key) =>
        Drawing.RowOf(key) is { } row ? OnOpenManifest.InvokeAsync(row.Entry.Resource) : Task.CompletedTask;

    /// <summary>A window chosen from the field; the caller's field, asked of the caller.</summary>
    private Task ChooseTheWindowAsync(string value)
    {
        // An unreadable value or the window already shown asks nothing of the caller.
        if (!Enum.TryParse<UsageWindow>(value, out var window) || window == Drawing.Window)
        {
            return Task.CompletedTask;
        }

        return WindowChanged.InvokeAsync(window);
    }

    /// <summary>A row again, for the one chosen from the lanes; the next drawing puts it in view.</summary>
    private Task ChooseInTheLanesAsync(string key)
    {
        // Set before telling the caller, so the render that follows scrolls the table to the row
        // chosen in the lanes.
        _reveal = true;
        return SelectedChanged.InvokeAsync(key);
    }

    /// <summary>A row again, with the table already showing it and no reason to bring it back.</summary>
    private Task ChooseInTheTableAsync(string key) => SelectedChanged.InvokeAsync(key);

    /// <summary>Enter opens the chosen row's object, and the table's keyboard moves selection.</summary>
    private Task PressAsync(KeyboardEventArgs key)
    {
        if (key.Key == "Enter")
        {
            // Enter with nothing chosen does nothing.
            return Drawing.Selected is { } chosen ? OpenManifestOfAsync(chosen) : Task.CompletedTask;
        }

        var rows = Drawing.Listed;
        if (rows.Length == 0)
        {
            return Task.CompletedTask;
        }

        var place = Drawing.PlaceOf(Drawing.Selected);
        var current = place >= 0 ? RowSelection.Of(place) : RowSelection.None;
        // Null when the keyboard helper does not handle that key, so selection stays put.
        var to = TableKeys.Pressed(current, key, rows.Length)?.LeadIndex;
        if (to is not null)
        {
            // A row out of view is still in the rows, so the next drawing puts it there.
            _reveal = true;
            return SelectedChanged.InvokeAsync(rows[to.Value].Key);
        }

        return Task.CompletedTask;
    }

    /// <summary>A kind or a severity ticked in the popup; the caller keeps or drops it.</summary>
    private Task ChooseToShowAsync(string key)
    {
        var filters = Drawing.Filters;
        // Keys must match those in GroupsOf. Any key not listed toggles Jobs.
        var to = key switch
        {
            EverythingKey => filters with { WarningsOnly = false },
            WarningsKey => filters with { WarningsOnly = true },
            "Events" => filters with { Events = !filters.Events },
            "Rollouts" => filters with { Rollouts = !filters.Rollouts },
            "Restarts" => filters with { Restarts = !filters.Restarts },
            "Scales" => filters with { Scales = !filters.Scales },
            "Pods" => filters with { Pods = !filters.Pods },
            "Nodes" => filters with { Nodes = !filters.Nodes },
            _ => filters with { Jobs = !filters.Jobs }
        };

        // The filter record is copied with one field changed. This component never keeps it; the
        // caller's answer comes back through Drawing.
        return FiltersChanged.InvokeAsync(to);
    }

    /// <summary>Synchronising text arrives as a bare string because that is what the control offers.</summary>
    private void Typed(string text)
    {
        _typed.Set(text);
        if (string.IsNullOrEmpty(text))
        {
            // Clearing cancels a pending ask too: waiting out the pause and then asking to change nothing would ask nothing
            _ = _filter.NowAsync(_ => Task.FromResult<string?>(null));
        }
        else
        {
            _filter.Ask(_ => Task.FromResult<string?>(text));
        }
    }

    /// <summary>Asks the caller to land the typed filter, and only once it is settled.</summary>
    private Task TellTheFilterAsync(string text)
    {
        // An empty box is sent as null, so an empty filter and no filter are the same. Nothing is
        // sent when it already matches.
        var to = string.IsNullOrEmpty(text) ? null : text;
        return !string.Equals(to, Drawing.Filters.Text, StringComparison.Ordinal)
            ? FiltersChanged.InvokeAsync(Drawing.Filters with { Text = to })
            : Task.CompletedTask;
    }

    /// <summary>Clearing also cancels a pending tell, since clearing afterwards would filter on nothing and carry the stale text.</summary>
    private Task ClearAsync()
    {
        // The pending ask is stopped before clearing, so it cannot land afterwards and restore the
        // old text.
        _filter.Stop();
        _typed.Set(null);
        // A new TimelineFilters drops the severity, the kinds and the text together.
        return FiltersChanged.InvokeAsync(new TimelineFilters());
    }

    /// <summary>The lanes' height the splitter chose, kept past the frame's.</summary>
    private void ResizeTheLanes(int height)
    {
        _lanes = height;
        // Marks the view as moved so ShouldRender lets the new size through even though Drawing is
        // unchanged.
        _moved = true;
    }

    /// <summary>The detail column's width the splitter chose, kept past the frame's.</summary>
    private void ResizeTheDetail(int width)
    {
        _detail = width;
        _moved = true;
    }

    /// <summary>The whole frame's height, which bounds the lanes' splitter.</summary>
    private void MeasureTheHeight(int height)
    {
        if (height <= 0)
        {
            return;
        }

        // Floors the height at 240 so the maximum (240 − 120 = 120) never drops below the 120
        // minimum. Non-positive sizes are ignored, and only a real change marks the view as moved.
        var theHeight = Math.Max(TheLeastHeight * 2, height);
        _moved |= theHeight != _height;
        _height = theHeight;
    }

    /// <summary>The whole frame's width, which bounds the detail's splitter.</summary>
    private void MeasureTheWidth(int width)
    {
        if (width <= 0)
        {
            return;
        }

        // Floors the width at 480 so the detail maximum (480 − 240 = 240) never drops below its
        // 240 minimum.
        var theWidth = Math.Max(TheLeastWidth * 2, width);
        _moved |= theWidth != _width;
        _width = theWidth;
    }
}
