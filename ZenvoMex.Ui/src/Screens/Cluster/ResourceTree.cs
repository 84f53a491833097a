using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The Resources section's kind tree — <see cref="Tree"/>, with the
/// counts that the section's subtitle is about in it.
/// <para>
/// A count is not just a fetch's answer: it's watched, for the time
/// the section is there to watch it in — see <see cref="DrawSoon"/> for
/// the way the counts are drawn.
/// </para>
/// </summary>
public sealed class ResourceTree : ComponentBase, IAsyncDisposable
{
    /// The layout the rows were last laid out from, so each pass can
    /// carry over which counts the last left started.
    private ResourceTreeLayout? _laid;

    // What this instance has already laid out, kept so a parameter
    // that is the same object as last time is not laid out again.
    private IReadOnlyList<TreeItem>? _laidItems;
    private IReadOnlyList<ResourceKindView>? _laidKinds;
    private IReadOnlySet<string>? _laidExpanded;
    private (string? Context, string? Namespace) _laidWhere;

    /// The cluster the counts were last taken of.
    private string? _countedOn;

    private bool _laying;
    private bool _layAgain;

    /// What was drawn last, kept so <see cref="ShouldRender"/> can
    /// say a pass's answer was the same one as before.
    private TreeRows? _drawnRows;
    private string? _drawnLabel;
    private string? _drawnSelected;

    private int _drawing;
    private ITimer? _timer;
    private bool _gone;

    /// <summary>
    /// Keyed by kind name. A kind is in here exactly while its count is running.
    /// </summary>
    private readonly Dictionary<string, KindCount> _counts = new(StringComparer.Ordinal);
    private TreeRows _rows = TreeRows.Empty;

    [Parameter]
    [EditorRequired]
    public required IReadOnlyList<TreeItem> Items { get; set; }

    [Parameter]
    [EditorRequired]
    public required string Label { get; set; }

    /// Which nodes are expanded.
    [Parameter]
    public IReadOnlySet<string> Expanded { get; set; } = new HashSet<string>(StringComparer.Ordinal);

    [Parameter]
    [EditorRequired]
    public required IReadOnlyList<ResourceKindView> Kinds { get; set; }

    /// The API server the counts are asked about.
    [Parameter]
    public string? Context { get; set; }

    /// The namespace the counts are asked about.
    [Parameter]
    public string? Namespace { get; set; }

    [Parameter]
    public EventCallback<IReadOnlySet<string>> ExpandedChanged { get; set; }

    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string?> SelectedChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnActivate { get; set; }

    [Parameter]
    public EventCallback<TreeMenuRequest> OnMenu { get; set; }

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private TimeProvider Time { get; set; } = null!;

    public async ValueTask DisposeAsync()
    {
        _gone = true;

        // Swapped out first, so a tick already running cannot dispose the same timer again.
        Interlocked.Exchange(ref _timer, null)?.Dispose();

        // Gathered before stopping, because StopEveryCount clears the dictionary these tasks are
        // read from.
        List<Task> counting = new(_counts.Count);
        foreach (KindCount count in _counts.Values)
        {
            counting.Add(count.Counting);
        }

        StopEveryCount();
        // Waits for every count loop to leave before disposal ends, so none outlives the
        // component.
        await Task.WhenAll(counting);
    }

    protected override void OnParametersSet()
    {
        // Counts taken of another cluster are stopped before anything
        // is laid out under the new parameters.
        if (Context != _countedOn)
        {
            // Stopping clears the counts, so this pass's Start begins each one again against the
            // new cluster.
            StopEveryCount();
            _countedOn = Context;
        }

        // Nothing here can change what is laid out unless one of the
        // parameters is a different object, or the page has moved to
        // another context or namespace.
        if (ReferenceEquals(Items, _laidItems)
            && ReferenceEquals(Kinds, _laidKinds)
            && ReferenceEquals(Expanded, _laidExpanded)
            && _laidWhere == (Context, Namespace))
        {
            return;
        }

        // Started without awaiting; LayOutAsync reports its own failures and joins passes that
        // overlap.
        _ = LayOutAsync();
    }

    protected override bool ShouldRender()
    {
        // Compared by reference: a layout that kept the same rows object means that nothing drawn
        // moved.
        if (ReferenceEquals(_rows, _drawnRows)
            && Label == _drawnLabel
            && Selected == _drawnSelected)
        {
            // Nothing that is drawn here has changed.
            return false;
        }

        (_drawnRows, _drawnLabel, _drawnSelected) = (_rows, Label, Selected);
        return true;
    }

    /// <summary>
    /// The first render happens with no ShouldRender check, so what it drew is recorded here.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            (_drawnRows, _drawnLabel, _drawnSelected) = (_rows, Label, Selected);
        }
    }

    /// <summary>
    /// Count what this layout wants started and stop what it wants
    /// stopped, then say what every count is now about.
    /// <para>
    /// One at a time: a pass asked for while another is running only
    /// marks that another is wanted.
    /// </para>
    /// </summary>
    private async Task LayOutAsync()
    {
        if (_laying)
        {
            // The pass that is running picks this up when its query returns and loops again.
            _layAgain = true;
            return;
        }

        _laying = true;

        try
        {
            do
            {
                _layAgain = false;

                // What is being laid out from is recorded as it arrives,
                // because the parameters can change during the await
                // below.
                (_laidItems, _laidKinds, _laidExpanded, _laidWhere) = (Items, Kinds, Expanded, (Context, Namespace));

                // Counts is sent as a copy, since the running loops keep changing the dictionary
                // during the await.
                ResourceTreeLayout layout = await Dispatcher.QueryAsync(new LayResourceTree
                {
                    Items = Items,
                    Kinds = Kinds,
                    Expanded = Expanded,
                    Context = Context,
                    Namespace = Namespace,
                    Counts = new Dictionary<string, KindCount>(_counts, StringComparer.Ordinal),
                    Before = _laid,
                });

                // Disposed during the await, so nothing is started on a component that is gone.
                if (_gone)
                {
                    return;
                }

                // A layout for a context or namespace the page has since
                // moved on from is not applied; another pass is.
                if (_layAgain
                    || layout.Context != Context
                    || layout.Namespace != Namespace)
                {
                    // A stale layout is dropped without applying its Start or Stop; the next pass
                    // works from _laid as it was.
                    _layAgain = true;
                    continue;
                }

                if (Apply(layout))
                {
                    // Outside of OnParametersSet, so naming it is the
                    // only thing that causes a redraw.
                    await InvokeAsync(StateHasChanged);
                }
            }
            while (_layAgain && !_gone);
        }
        catch (Exception exception)
        {
            // Hands the failure to the renderer as an error of this component, not an unobserved
            // task.
            await DispatchExceptionAsync(exception);
        }
        finally
        {
            // Runs even on failure, so a later pass is not turned away forever.
            _laying = false;
        }
    }

    private bool Apply(ResourceTreeLayout layout)
    {
        _laid = layout;

        // Stopped before anything that's started, so a kind that has
        // moved from being stopped here to being asked about again in
        // this same pass isn't put into the wrong half of
        // <see cref="_counts"/>.
        foreach (string kind in layout.Stop)
        {
            if (_counts.Remove(kind, out KindCount? count))
            {
                Stop(count);
            }
        }

        // With no context nothing is started, though Stop still ran above.
        if (layout.Context is string context)
        {
            foreach ((ResourceKindView kind, string? scope) in layout.Start)
            {
                KindCount count = new()
                {
                    Context = context,
                    Namespace = scope,
                };

                // A kind already counting is kept, so its running watch and its last reading are
                // left in place.
                if (_counts.TryAdd(kind.Name, count))
                {
                    // Assigned after TryAdd, so the entry is in place before the loop writes Last
                    // into it.
                    count.Counting = CountAsync(kind, count);
                }
            }
        }

        if (ReferenceEquals(layout.Rows, _rows))
        {
            // False tells the caller that no redraw is needed.
            return false;
        }

        _rows = layout.Rows;
        return true;
    }

    private void StopEveryCount()
    {
        foreach (KindCount count in _counts.Values)
        {
            Stop(count);
        }

        _counts.Clear();
    }

    private static void Stop(KindCount count)
    {
        // Not awaited; the count loop ends through its token on its own.
        _ = count.Watch.CancelAsync();
    }

    private async Task CountAsync(ResourceKindView kind, KindCount count)
    {
        // Taken once, so the catch below tests the very token this loop used.
        CancellationToken stop = count.Watch.Token;

        try
        {
            await foreach (ResourceCount counted in Dispatcher
                .Stream(new WatchResourceCount
                {
                    Context = count.Context,
                    Kind = kind.Name,
                    Namespace = count.Namespace,
                }, stop)
                .WithCancellation(stop))
            {
                // Each answer only records the count and asks for a redraw, so a burst of answers
                // gives one pass per interval.
                count.Last = counted;
                DrawSoon();
            }
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            // The component went, or the kind stopped being one that
            // wanted counting.
        }
        catch (Exception exception)
        {
            await DispatchExceptionAsync(exception);
        }
    }

    /// <summary>
    /// Start the clock for redrawing the counts, if it isn't already
    /// running. One clock shared by every count, rather than a
    /// <c>Timer</c> per kind.
    /// </summary>
    private void DrawSoon()
    {
        // Only the first count to ask in an interval makes a timer; the rest see 1 and leave.
        if (Interlocked.Exchange(ref _drawing, 1) == 1)
        {
            return;
        }

        // Fires once after ChangeInterval, with no period.
        ITimer timer = Time.CreateTimer(
            _ => Draw(),
            null,
            ClusterScreen.ChangeInterval,
            Timeout.InfiniteTimeSpan);

        // Whichever timer this replaces is disposed, so at most one stays held.
        Interlocked.Exchange(ref _timer, timer)?.Dispose();
    }

    private void Draw()
    {
        // Cleared before the pass is queued, so an answer that comes during the pass starts a new
        // timer rather than being lost.
        Volatile.Write(ref _drawing, 0);
        // The timer fires on a pool thread; the pass must run on the renderer's dispatcher.
        _ = InvokeAsync(() =>
        {
            // Nothing is laid out once the component is gone.
            return _gone ? Task.CompletedTask : LayOutAsync();
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Jalronor.Sdk.Ui.Components.Trees.Tree>(0);
        builder.AddComponentParameter(1, "Rows", _rows);
        builder.AddComponentParameter(2, "Label", Label);
        // Each callback is recreated against this component, so invoking it also re-renders the
        // tree.
        builder.AddComponentParameter(3, "ExpandedChanged", EventCallback.Factory.Create(this, ExpandedChanged));
        builder.AddComponentParameter(4, "Selected", Selected);
        builder.AddComponentParameter(5, "SelectedChanged", EventCallback.Factory.Create(this, SelectedChanged));
        builder.AddComponentParameter(6, "OnActivate", EventCallback.Factory.Create(this, OnActivate));
        builder.AddComponentParameter(7, "OnMenu", EventCallback.Factory.Create(this, OnMenu));
        builder.CloseComponent();
    }
}
