namespace Jalronor.Sdk.Ui;

/// <summary>
/// Saves what a switch has changed, as later as it dares.
/// </summary>
/// <remarks>
/// The place writes the notes to the file of the place that it opens, so a switch
/// that writes at once costs one whole write of the file for every change, and a
/// binding that writes while it is being typed into does that for every key that
/// is pressed. All of them want asking. The first ask writes at once, since that
/// is what the person means, and every ask after it in <see cref="Interval" /> is
/// saved by the one that comes when it runs out.
/// </remarks>
public sealed class SpacedSave : IDisposable
{
    private readonly TimeProvider _clock;

    private readonly Func<Func<Task>, Task> _onTheScreen;

    private readonly Func<CancellationToken, Task> _save;

    private DateTimeOffset? _last;
    private ITimer? _pending;

    /// <param name="clock">The clock, which the time of a place belongs to.</param>
    /// <param name="interval">How long must pass between two writes.</param>
    /// <param name="onTheScreen">What a write is done on, since the clock runs on no one's thread.</param>
    /// <param name="save">Writes what is pending, from a task.</param>
    public SpacedSave(
        TimeProvider clock,
        TimeSpan interval,
        Func<Func<Task>, Task> onTheScreen,
        Func<CancellationToken, Task> save)
    {
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(onTheScreen);
        ArgumentNullException.ThrowIfNull(save);
        ArgumentOutOfRangeException.ThrowIfLessThan(interval, TimeSpan.Zero);

        _clock = clock;
        Interval = interval;
        _onTheScreen = onTheScreen;
        _save = save;
    }

    /// <summary>The longest any change waits to be written.</summary>
    public TimeSpan Interval { get; }

    /// <summary>
    /// Writes at once if nothing was asked for in the last <see cref="Interval" />,
    /// and arms the next write if something was.
    /// </summary>
    /// <remarks>
    /// A change that is asked for after the next write has already run waits no
    /// longer than a change that is asked for before it.
    /// </remarks>
    public Task AskAsync(CancellationToken cancellation)
    {
        // An ask while a write is armed adds nothing, because the armed write saves whatever has
        // changed by the time it runs.
        if (_pending is not null)
        {
            return Task.CompletedTask;
        }

        // With an interval of 500 ms and a last write 200 ms ago, the wait is 300 ms; with no
        // write yet, there is no wait.
        var wait = _last is { } at
            ? at + Interval - _clock.GetUtcNow()
            : TimeSpan.Zero;
        if (wait <= TimeSpan.Zero)
        {
            return SaveAsync(cancellation);
        }

        // The timer fires once and is never repeated; the write is posted through the screen's
        // callback because the timer's thread is not the renderer's.
        _pending = _clock.CreateTimer(
            _ => _ = _onTheScreen(() => SaveAsync(cancellation)),
            null,
            wait,
            Timeout.InfiniteTimeSpan);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes what is pending at once, for the end of the place, which is the
    /// last chance there is.
    /// </summary>
    public void Flush()
    {
        // Nothing armed means nothing is waiting, so a flush with no pending change writes
        // nothing.
        if (_pending is null)
        {
            return;
        }

        _ = SaveAsync(CancellationToken.None);
    }

    /// <summary>Flushes.</summary>
    public void Dispose() => Flush();

    private Task SaveAsync(CancellationToken cancellation)
    {
        // Cleared and stamped before the save runs, so an ask made during a slow save arms a new
        // write rather than being swallowed.
        _pending?.Dispose();
        _pending = null;
        _last = _clock.GetUtcNow();

        return _save(cancellation);
    }
}
