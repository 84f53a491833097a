using ZenvoMex.Contracts.Logs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// One container's log output. Follows new lines as they arrive, wraps and
/// timestamps them on request, and can show the previous container's lines
/// instead. Lines are laid out in the columns that fit and shown virtualized;
/// a search marks its matches and can show only the lines that match.
///
/// <see cref="FocusAsync"/> hands the lines the keyboard, for instance once
/// something that had it is gone.
/// </summary>
public sealed class LogView : ComponentBase, IAsyncDisposable
{
    public const string Script = "./_content/ZenvoMex.Ui/Components/Logs/LogView.razor.js";

    /// <summary>
    /// How long to wait before laying out lines that keep coming, and before
    /// saying that a new search is still running.
    /// </summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

    /// <summary>The gaps after the time column and after the source column.</summary>
    public const int GapAfterTheInstant = 2;
    public const int GapAfterTheSource = 1;

    private const float TheLineHeight = 22f;
    private const int TheOverscan = 30;

    private readonly CancellationTokenSource _gone = new();
    private ElementReference _root;
    private ElementReference _text;
    private InlineSearch? _searchBar;
    private LogRowsLaid _laid = LogRowsLaid.None;
    private bool _searching;
    private bool _filtered;
    private bool _focusTheSearch;
    private bool _focusTheLines;
    private bool _reveal; // starting at the current match.
    private IJSObjectReference? _module;
    private DotNetObjectReference<LogView>? _self;
    private LogLines? _observed;
    private IDisposable? _observation;
    private ITimer? _linesTimer; // lays out the lines that came, once Interval has passed.
    private int _linesDue; // 1 while that is pending.
    private bool _laying; // a layout is running.
    private bool _layAgain; // asked for again while one was running.
    private long _asked;
    private long _laidAsked; // the asking the current layout answers.
    private long _revealFrom; // the asking whose layout can show the match.
    private LogRowsLaid? _endedAt; // the tail it last followed.
    private bool _toTheEnd; // asking to get there, rather than follow going on.
    private int _columns; // how many fit, 0 none.
    private (bool SoftWrap, bool Timestamps, CultureInfo Culture) _laidWith;
    private SearchQuery _query = new() { Text = string.Empty };
    private LogSearchResult _search = LogSearchResult.Of(new SearchQuery { Text = string.Empty });
    private CancellationTokenSource? _searchRun;
    private bool _searchRunning;
    private bool _searchAgain; // lines came to the log since the asking out, so again after.
    private bool _freshSearch; // a new search, rather than one for lines that came.
    private bool _saysSearching; // what's said while waiting.
    private ITimer? _searchingSaid;

    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The lines to show; lines that come to them are laid out after <see cref="Interval"/>.</summary>
    [Parameter, EditorRequired] public required LogLines Lines { get; set; }

    /// <summary>Which container's lines, or <see langword="null"/> until one's chosen.</summary>
    [Parameter] public string? Container { get; set; }
    [Parameter] public EventCallback<string> ContainerChanged { get; set; }

    /// <summary>The containers a line can come from.</summary>
    [Parameter] public IReadOnlyList<string> Containers { get; set; } = Array.Empty<string>();

    [Parameter] public bool Following { get; set; }
    [Parameter] public EventCallback<bool> FollowingChanged { get; set; }

    /// <summary>The previous container, or <see langword="null"/> where there is none.</summary>
    [Parameter] public PreviousContainerView? Previous { get; set; }

    /// <summary>Whether the previous container's being shown, instead of the current one.</summary>
    [Parameter] public bool ReadingPrevious { get; set; }
    [Parameter] public EventCallback<bool> ReadingPreviousChanged { get; set; }

    [Parameter] public bool SoftWrap { get; set; }
    [Parameter] public EventCallback<bool> SoftWrapChanged { get; set; }

    [Parameter] public bool Timestamps { get; set; }
    [Parameter] public EventCallback<bool> TimestampsChanged { get; set; }

    [Parameter] public EventCallback OnClear { get; set; }
    [Parameter] public EventCallback OnDownload { get; set; }

    /// <summary>Whether to offer showing the previous container's lines.</summary>
    [Parameter] public bool OffersPrevious { get; set; } = true;

    /// <summary>Whether a download is running: a loader takes the download button's place.</summary>
    [Parameter] public bool Downloading { get; set; }

    /// <summary>
    /// A line above the lines: what the container said when it stopped, for
    /// instance.
    /// </summary>
    [Parameter] public RenderFragment? Notice { get; set; }

    [CascadingParameter] private DesktopHostKind Host { get; set; }

    private string? UnavailableInTheDemo
        => Host is DesktopHostKind.Demo ? Text["LogView_UnavailableInTheDemo"].Value : null;
    [Inject] private IStringLocalizer<LogView> Text { get; set; } = null!;
    [Inject] private IJSRuntime Scripts { get; set; } = null!;
    [Inject] private TimeProvider Time { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    private bool ShowsPrevious
        => ReadingPrevious && Previous != null;

    private IReadOnlyList<DropdownOption> ContainerOptions
        => [.. Containers.Select(name => new DropdownOption { Value = name, Label = name })];

    /// <summary>The widths of the time column and of the source column.</summary>
    private string ColumnsStyle
        => string.Create(
            CultureInfo.InvariantCulture,
            $"--log-view-time-columns: {_laid.TimeColumns}; --log-view-source-columns: {_laid.SourceColumns}");

    /// <summary>Whether the lines show the search's matches.</summary>
    private bool Marking
        => _searching && _search.Marks;

    /// <summary>How many matches, unless a new search is running or the search was too slow.</summary>
    private int? Total
        => _freshSearch || _search.TooSlow ? null : _search.Total;

    private string? SearchState
        => _saysSearching
            ? "searching"
            : !_searchRunning && _search.TooSlow ? "slow" : null;

    private static string StateMessageOf(string state)
        => state == "slow" ? "LogView_Search_TooSlow" : "LogView_Search_Searching";

    /// <summary>Gives the lines the keyboard.</summary>
    public ValueTask FocusAsync()
        => _text.FocusAsync();

    public async ValueTask DisposeAsync()
    {
        await _gone.CancelAsync();

        _observation?.Dispose();
        Interlocked.Exchange(ref _linesTimer, null)?.Dispose();
        _searchingSaid?.Dispose();
        _searchRun?.Dispose();

        try
        {
            if (_module != null)
            {
                await _module.InvokeVoidAsync("forget", _text);
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }

        _self?.Dispose();
        _gone.Dispose();
    }

    protected override Task OnParametersSetAsync()
    {
        var laying = (SoftWrap, Timestamps, CultureInfo.CurrentCulture);

        if (!ReferenceEquals(Lines, _observed))
        {
            _observation?.Dispose();

            _observed = Lines;
            _observation = Lines.Observe(LinesChanged);
            _laidWith = laying;

            if (_searching)
                return SearchAsync(_query);

            Lay();

            return Task.CompletedTask;
        }

        if (laying != _laidWith || Lines.Revision != _laid.Revision)
        {
            _laidWith = laying;
            Lay();
        }

        return Task.CompletedTask;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _self = DotNetObjectReference.Create(this);
            _module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);

            await _module.InvokeVoidAsync("follow", _text, _self, _root);
        }

        if (_focusTheSearch && _searchBar != null)
        {
            _focusTheSearch = false;
            await _searchBar.FocusAsync();
        }

        if (_focusTheLines)
        {
            _focusTheLines = false;
            await _text.FocusAsync();
        }

        if (_module is null)
            return;

        if (_reveal && _laidAsked >= _revealFrom)
        {
            _reveal = false;
            _endedAt = _laid;

            if (_laid.CurrentRow >= 0)
                await _module.InvokeVoidAsync("reveal", _text, _laid.CurrentRow, TheLineHeight);

            return;
        }

        if (!Following || !_toTheEnd && ReferenceEquals(_laid, _endedAt))
            return;

        _toTheEnd = false;
        _endedAt = _laid;

        await _module.InvokeVoidAsync("end", _text);
    }

    /// <summary>Called from script when the lines are scrolled away from the end: stops following.</summary>
    [JSInvokable]
    public Task LeftTheEndAsync()
    {
        if (!Following || ShowsPrevious)
            return Task.CompletedTask;

        return FollowingChanged.InvokeAsync(false);
    }

    /// <summary>Called from script when the number of columns that fit changes.</summary>
    [JSInvokable]
    public Task ColumnsChangedAsync(int columns)
    {
        columns = Math.Max(0, columns);

        return columns == _columns
            ? Task.CompletedTask
            : InvokeAsync(() =>
            {
                _columns = columns;
                Lay();
            });
    }

    /// <summary>Ctrl+F or Cmd+F opens the search.</summary>
    private Task KeyAsync(KeyboardEventArgs key)
        => key.Key is "f" or "F" && (key.MetaKey || key.CtrlKey) && !(key.ShiftKey || key.AltKey)
            ? OpenSearchAsync()
            : Task.CompletedTask;

    /// <summary>Opening the bar, and going to looking for text.</summary>
    private Task OpenSearchAsync()
    {
        _focusTheSearch = true;

        if (_searching)
            return Task.CompletedTask;

        _searching = true;

        return SearchAsync(_query);
    }

    /// <summary>
    /// Looking for the text. A search still running after <see cref="Interval"/>
    /// says so.
    /// </summary>
    private Task SearchAsync(SearchQuery query)
    {
        _query = query;
        _search = LogSearchResult.Of(query);
        _searchAgain = false;

        if (query.Text.Length == 0)
        {
            StopSearching();
            Lay();

            return Task.CompletedTask;
        }

        // The old matches are no longer marked while the new ones are looked for.
        Lay();

        return RunSearchAsync(
            new SearchLog { Lines = Lines, Query = query },
            fresh: true);
    }

    /// <summary>
    /// Looking again for the text, since lines came to the log; where a search
    /// is running, once it's done.
    /// </summary>
    private void SearchTheNewLines()
    {
        if (!Marking)
            return;

        if (_searchRunning)
        {
            _searchAgain = true;

            return;
        }

        RunSearchAsync(
            new SearchLog { Lines = Lines, Query = _search.Query, Before = _search });
    }

    private async Task RunSearchAsync(SearchLog asked, bool fresh = false)
    {
        // A search still running is left behind.
        StopSearching();

        var run = _searchRun = CancellationTokenSource.CreateLinkedTokenSource(_gone.Token);

        _searchRunning = true;
        _freshSearch = fresh;

        if (fresh)
            _searchingSaid = Time.CreateTimer(
                static state =>
                {
                    var (view, run) = ((LogView, CancellationTokenSource))state!;

                    _ = view.InvokeAsync(() => view.SaySearching(run));
                },
                (this, run),
                Interval,
                Timeout.InfiniteTimeSpan);

        LogSearchResult result;

        try
        {
            result = await Dispatcher.QueryAsync(asked, run.Token);
        }
        catch (OperationCanceledException) when (run.IsCancellationRequested)
        {
            return;
        }

        if (!ReferenceEquals(run, _searchRun))
            return;

        StopSearching();

        _search = result;

        Lay();
        StateHasChanged();

        // A new search goes to its current match.
        if (fresh)
            await GoneToTheCurrentAsync();

        if (_searchAgain)
        {
            _searchAgain = false;

            SearchTheNewLines();
        }
    }

    /// <summary>Saying searching, where the search has been waiting long enough to be noticed.</summary>
    private void SaySearching(CancellationTokenSource run)
    {
        if (!ReferenceEquals(run, _searchRun) || !_searchRunning || !_freshSearch)
            return;

        _saysSearching = true;
        StateHasChanged();
    }

    /// <summary>Cancels the running search and stops saying it's searching.</summary>
    private void StopSearching()
    {
        _searchRun?.Cancel();
        _searchRun?.Dispose();
        _searchRun = null;

        _searchingSaid?.Dispose();
        _searchingSaid = null;

        _searchRunning = false;
        _freshSearch = false;
        _saysSearching = false;
    }

    /// <summary>Stepping the found ones, and going to the new one.</summary>
    private Task NextAsync()
    {
        _search = _search.Next();

        Lay();

        return GoneToTheCurrentAsync();
    }

    private Task PreviousAsync()
    {
        _search = _search.Previous();

        Lay();

        return GoneToTheCurrentAsync();
    }

    /// <summary>Only the lines with the text showing on them, or not.</summary>
    private Task FilterAsync(bool on)
    {
        _filtered = on;

        Lay();

        return GoneToTheCurrentAsync();
    }

    /// <summary>
    /// Goes to the current match once it's laid out, and stops following so
    /// the lines stay there.
    /// </summary>
    private Task GoneToTheCurrentAsync()
    {
        if (_search.Selected is null || !Marking)
            return Task.CompletedTask;

        _reveal = true;
        _revealFrom = _asked;

        return Following && !ShowsPrevious
            ? FollowingChanged.InvokeAsync(false)
            : Task.CompletedTask;
    }

    /// <summary>Closes the search bar, and the search behind it.</summary>
    private void CloseSearch()
    {
        StopSearching();

        _searching = false;
        _filtered = false;

        _focusTheLines = true;

        Lay();
    }

    private Task ToggleFollowingAsync()
    {
        // Turning following on goes to the end straight away.
        _toTheEnd = !Following;

        return FollowingChanged.InvokeAsync(!Following);
    }

    private Task ChooseTheContainerAsync(string? name)
        => name is null ? Task.CompletedTask : ContainerChanged.InvokeAsync(name);

    /// <summary>
    /// Lines came to the log: they're laid out and searched once
    /// <see cref="Interval"/> has passed, so a burst of lines asks once.
    /// </summary>
    private void LinesChanged()
    {
        // One timer at a time: lines that come meanwhile are laid out with it.
        if (Interlocked.Exchange(ref _linesDue, 1) == 1 || _gone.IsCancellationRequested)
            return;

        var due = Time.CreateTimer(
            static state => ((LogView)state!).InvokeAsync(((LogView)state!).LinesDue),
            this,
            Interval,
            Timeout.InfiniteTimeSpan);

        Interlocked.Exchange(ref _linesTimer, due)?.Dispose();
    }

    private void LinesDue()
    {
        Interlocked.Exchange(ref _linesTimer, null)?.Dispose();
        Volatile.Write(ref _linesDue, 0);

        if (_gone.IsCancellationRequested)
            return;

        Lay();
        SearchTheNewLines();
    }

    private void Lay()
    {
        // One layout runs at a time; asking meanwhile runs another after it.
        _asked++;

        if (_laying)
        {
            _layAgain = true;

            return;
        }

        LayAsync();
    }

    private async Task LayAsync()
    {
        _laying = true;

        try
        {
            do
            {
                _layAgain = false;

                var asked = _asked;

                _laid = await Dispatcher.QueryAsync(
                    new LayLogRows
                    {
                        Lines = Lines,
                        SoftWrap = SoftWrap,
                        Timestamps = Timestamps,
                        Columns = _columns,
                        Culture = CultureInfo.CurrentCulture,
                        Search = Marking ? _search : null,
                        Filtered = _filtered,
                        EndText = Text["LogView_End"],
                        Before = _laid,
                    },
                    _gone.Token);

                _laidAsked = asked;

                StateHasChanged();
            }
            while (_layAgain && !_gone.IsCancellationRequested);
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            await DispatchExceptionAsync(ex);
        }
        finally
        {
            _laying = false;
        }
    }

    private LocalizedString PreviousHintOf(PreviousContainerView previous)
        => previous.Reason.Length == 0
            ? Text["LogView_Previous_HintWithoutReason", previous.ExitCode]
            : Text["LogView_Previous_Hint", previous.Reason, previous.ExitCode];

    private static string? SourceClassOf(LogViewSource source)
        => source is null
            ? null
            : "log-view-source-" + source.Color.ToString().ToLowerInvariant();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "log-view");
        builder.AddAttribute(2, "aria-label", Label);
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddElementReferenceCapture(5, value => _root = value);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "log-view-toolbar");
        builder.AddAttribute(8, "role", "toolbar");
        builder.AddAttribute(9, "aria-label", Text["LogView_Actions"].Value);

        if (Containers.Count > 1)
        {
            builder.OpenComponent<ToolbarDropdown>(11);
            builder.AddComponentParameter(12, "Label", Text["LogView_Container"].Value);
            builder.AddComponentParameter(13, "Value", Container);
            builder.AddComponentParameter(14, "Options", ContainerOptions);
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, ChooseTheContainerAsync));
            builder.CloseComponent();
        }

        if (OffersPrevious)
        {
            builder.OpenComponent<ToolbarButton>(16);
            builder.AddComponentParameter(17, "data-action", "previous");
            builder.AddComponentParameter(18, "Icon", "run/rerun");
            builder.AddComponentParameter(19, "Label", Text["LogView_Previous"].Value);
            builder.AddComponentParameter(20, "Toggled", ShowsPrevious);
            builder.AddComponentParameter(21, "Disabled", Previous == null);
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, () => ReadingPreviousChanged.InvokeAsync(!ReadingPrevious)));
            builder.CloseComponent();
        }

        if (OffersPrevious || Containers.Count > 1)
        {
            builder.OpenComponent<ToolbarSeparator>(23);
            builder.CloseComponent();
        }

        builder.OpenComponent<ToolbarButton>(24);
        builder.AddComponentParameter(25, "data-action", "follow");
        builder.AddComponentParameter(26, "Icon", "scrollDown");
        builder.AddComponentParameter(27, "Label", Text["LogView_Follow"].Value);
        builder.AddComponentParameter(28, "Toggled", Following);
        builder.AddComponentParameter(29, "Disabled", ShowsPrevious);
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, ToggleFollowingAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\r\n        ");

        builder.OpenComponent<ToolbarButton>(32);
        builder.AddComponentParameter(33, "data-action", "soft-wrap");
        builder.AddComponentParameter(34, "Icon", "general/softWrap");
        builder.AddComponentParameter(35, "Label", Text["LogView_SoftWrap"].Value);
        builder.AddComponentParameter(36, "Toggled", SoftWrap);
        builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, () => SoftWrapChanged.InvokeAsync(!SoftWrap)));
        builder.CloseComponent();
        builder.AddMarkupContent(38, "\r\n        ");

        builder.OpenComponent<ToolbarButton>(39);
        builder.AddComponentParameter(40, "data-action", "timestamps");
        builder.AddComponentParameter(41, "Icon", "general/history");
        builder.AddComponentParameter(42, "Label", Text["LogView_Timestamps"].Value);
        builder.AddComponentParameter(43, "Toggled", Timestamps);
        builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, () => TimestampsChanged.InvokeAsync(!Timestamps)));
        builder.CloseComponent();
        builder.AddMarkupContent(45, "\r\n        ");

        builder.OpenComponent<ToolbarButton>(46);
        builder.AddComponentParameter(47, "data-action", "clear");
        builder.AddComponentParameter(48, "Icon", "general/remove");
        builder.AddComponentParameter(49, "Label", Text["LogView_Clear"].Value);
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, OnClear));
        builder.CloseComponent();

        if (Downloading)
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "log-view-downloading");
            builder.OpenComponent<Loader>(54);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<ToolbarButton>(55);
            builder.AddComponentParameter(56, "data-action", "download");
            builder.AddComponentParameter(57, "Icon", "general/download");
            builder.AddComponentParameter(58, "Label", Text["LogView_Download"].Value);
            builder.AddComponentParameter(59, "Disabled", Container == null);
            builder.AddComponentParameter(60, "Unavailable", UnavailableInTheDemo);
            builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create(this, OnDownload));
            builder.CloseComponent();
        }

        if (ShowsPrevious && Previous is { } previous)
        {
            var hint = PreviousHintOf(previous);

            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "class", "log-view-previous");
            builder.OpenComponent<Hint>(65);
            builder.AddComponentParameter(66, "data-message", hint.Name);
            builder.AddComponentParameter(67, "data-code", previous.ExitCode.ToString(CultureInfo.InvariantCulture));
            builder.AddComponentParameter(68, "data-reason", previous.Reason.Length == 0 ? null : previous.Reason);
            builder.AddComponentParameter(69, "Text", hint.Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        if (Notice is not null)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "log-view-notice");
            builder.AddContent(73, Notice);
            builder.CloseElement();
        }

        if (_searching)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "log-view-search");
            builder.AddAttribute(76, "data-current", Total is null ? null : (object)_search.Current);
            builder.AddAttribute(77, "data-total", (object?)Total);
            builder.AddAttribute(78, "data-state", SearchState);
            builder.OpenComponent<InlineSearch>(80);
            builder.AddComponentParameter(81, "Query", _query);
            builder.AddComponentParameter(82, "QueryChanged", EventCallback.Factory.Create<SearchQuery>(this, SearchAsync));
            builder.AddComponentParameter(83, "Total", Total);
            builder.AddComponentParameter(84, "Current", _search.Current);
            builder.AddComponentParameter(85, "Invalid", _search.Invalid);
            builder.AddComponentParameter(86, "OnNext", EventCallback.Factory.Create(this, NextAsync));
            builder.AddComponentParameter(87, "OnPrevious", EventCallback.Factory.Create(this, PreviousAsync));
            builder.AddComponentParameter(88, "Filtered", _filtered);
            builder.AddComponentParameter(89, "FilteredChanged", EventCallback.Factory.Create<bool>(this, FilterAsync));
            builder.AddComponentParameter(90, "OnClose", EventCallback.Factory.Create(this, CloseSearch));
            builder.AddComponentReferenceCapture(91, value => _searchBar = (InlineSearch)value);
            builder.CloseComponent();

            var state = SearchState;

            if (state is not null)
            {
                builder.OpenElement(92, "p");
                builder.AddAttribute(93, "class", "log-view-search-state");
                builder.AddAttribute(94, "role", "status");
                builder.AddAttribute(95, "data-message", StateMessageOf(state));
                builder.AddContent(97, Text[StateMessageOf(state)].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "log-view-text");
        builder.AddAttribute(100, "role", "log");
        builder.AddAttribute(101, "aria-label", Label);
        builder.AddAttribute(102, "tabindex", "0");
        builder.AddElementReferenceCapture(104, value => _text = value);

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "log-view-lines " + (SoftWrap ? "log-view-soft-wrap" : null));
        builder.AddAttribute(107, "style", ColumnsStyle);

        builder.OpenComponent<Virtualize<LogViewRow>>(109);
        builder.AddComponentParameter(110, "Items", _laid.Rows);
        builder.AddComponentParameter(111, "ItemSize", TheLineHeight);
        builder.AddComponentParameter(112, "OverscanCount", TheOverscan);
        builder.AddComponentParameter(113, "ChildContent", (RenderFragment<LogViewRow>)(row => rowBuilder =>
        {
            rowBuilder.OpenElement(114, "div");
            rowBuilder.AddAttribute(115, "data-message", row.Message);
            rowBuilder.AddAttribute(116, "class", "log-view-line " + (row.IsEnd ? "log-view-end" : null)
                + " " + (row.IsNotice ? "log-view-notice-line" : null)
                + " " + (row.IsWrapped ? "log-view-wrapped" : null));
            rowBuilder.SetKey(row.Key);

            if (row.Time is not null)
            {
                rowBuilder.OpenElement(118, "span");
                rowBuilder.AddAttribute(119, "class", "log-view-time");
                rowBuilder.AddContent(121, row.Time);
                rowBuilder.CloseElement();
            }

            if (_laid.SourceColumns > 0)
            {
                rowBuilder.OpenElement(122, "span");
                rowBuilder.AddAttribute(123, "class", "log-view-source " + SourceClassOf(row.Source));
                rowBuilder.AddContent(125, row.Source?.Name);
                rowBuilder.CloseElement();
            }

            rowBuilder.OpenElement(126, "span");
            rowBuilder.AddAttribute(127, "class", "log-view-content");

            if (row.Pieces.Count == 0)
            {
                rowBuilder.AddContent(129, row.Text);
            }
            else
            {
                foreach (var piece in row.Pieces)
                {
                    if (piece.IsMark)
                    {
                        rowBuilder.OpenElement(130, "mark");
                        rowBuilder.AddAttribute(131, "class", "log-view-match " + (piece.IsCurrent ? "log-view-match-current" : null));
                        rowBuilder.AddContent(133, piece.Text);
                        rowBuilder.CloseElement();
                    }
                    else
                    {
                        rowBuilder.AddContent(134, piece.Text);
                    }
                }
            }

            rowBuilder.CloseElement();
            rowBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
