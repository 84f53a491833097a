using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui;

/// <summary>
/// A region of a screen drawn from one <see cref="ObservedState{T}" />: it is drawn again when the
/// state changes, and not when the screen around it is, unless its content changed. It may also
/// keep the state fresh itself, by asking <see cref="Refresh" /> every <see cref="Interval" />.
/// </summary>
public sealed class ObservedRegion<T> : ComponentBase, IDisposable
{
    /// <summary>How long a change waits to be drawn when no <see cref="Delay" /> is given, so a burst of changes is drawn once.</summary>
    public static readonly TimeSpan DefaultDelay = TimeSpan.FromMilliseconds(50);

    private ObservedState<T>? _observed;
    private IDisposable? _observation;
    private RenderFragment<T>? _drawnWith;
    private bool _changed = true;
    private bool _disposed;
    private ITimer? _delayed;
    private CancellationTokenSource? _polling;
    private (TimeSpan? Interval, bool Polls) _polled;

    /// <summary>The state the region is drawn from.</summary>
    [Parameter, EditorRequired]
    public required ObservedState<T> State { get; set; }

    /// <summary>What the region draws of the state's value; nothing when left out.</summary>
    [Parameter]
    public RenderFragment<T>? ChildContent { get; set; }

    /// <summary>How long a change waits to be drawn; <see cref="DefaultDelay" /> when left out, at once when zero.</summary>
    [Parameter]
    public TimeSpan? Delay { get; set; }

    /// <summary>Reads the state's next value; asked every <see cref="Interval" /> while <see cref="Active" />.</summary>
    [Parameter]
    public Func<CancellationToken, Task<T>>? Refresh { get; set; }

    /// <summary>How often <see cref="Refresh" /> is asked; never when left out.</summary>
    [Parameter]
    public TimeSpan? Interval { get; set; }

    /// <summary>Whether <see cref="Refresh" /> is asked now, such as while what it reads is in view.</summary>
    [Parameter]
    public bool Active { get; set; } = true;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    public void Dispose()
    {
        _disposed = true;
        _observation?.Dispose();
        _delayed?.Dispose();
        _polling?.Cancel();
    }

    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(State, _observed))
        {
            _observation?.Dispose();
            _observed = State;
            _observation = State.Observe(Changed);
            _changed = true;
        }

        if (!ReferenceEquals(ChildContent, _drawnWith))
        {
            _drawnWith = ChildContent;
            _changed = true;
        }

        // Polling starts, stops or changes pace with the parameters that drive it.
        var polled = (Interval, Refresh is not null && Interval is { } every && every > TimeSpan.Zero);
        if (polled != _polled)
        {
            _polled = polled;
            _polling?.Cancel();
            _polling = null;
            if (polled.Item2)
            {
                _polling = new CancellationTokenSource();
                _ = PollAsync(Interval!.Value, _polling.Token);
            }
        }
    }

    protected override bool ShouldRender() => _changed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        _changed = false;
        builder.AddContent(0, ChildContent?.Invoke(State.Value));
    }

    /// <summary>Heard from the state, on whatever thread set it.</summary>
    private void Changed()
    {
        var delay = Delay ?? DefaultDelay;
        if (delay <= TimeSpan.Zero)
        {
            _ = InvokeAsync(Draw);
            return;
        }

        // A change heard while one waits is drawn with it.
        if (_delayed is not null)
        {
            return;
        }

        _delayed = Clock.CreateTimer(_ => _ = InvokeAsync(() =>
        {
            _delayed?.Dispose();
            _delayed = null;
            Draw();
        }), null, delay, Timeout.InfiniteTimeSpan);
    }

    private void Draw()
    {
        if (_disposed)
        {
            return;
        }

        _changed = true;
        StateHasChanged();
    }

    private async Task PollAsync(TimeSpan every, CancellationToken stop)
    {
        using var ticks = new PeriodicTimer(every, Clock);
        try
        {
            while (await ticks.WaitForNextTickAsync(stop))
            {
                if (Active && Refresh is { } refresh)
                {
                    State.Set(await refresh(stop));
                }
            }
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
        }
    }
}
