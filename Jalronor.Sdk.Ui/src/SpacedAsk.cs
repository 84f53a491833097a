namespace Jalronor.Sdk.Ui;

/// <summary>
/// Asks a question once the asking has paused, and shows only the answer to the last one asked.
/// </summary>
/// <remarks>
/// A sibling of <see cref="SpacedSave" />, for what is typed into a search: every ask waits out
/// <see cref="Interval" /> afresh, so a burst of keys asks once, for what was typed last. A
/// question still out when a newer one is asked is cancelled, and its answer, should it still
/// come, is not shown.
/// </remarks>
public sealed class SpacedAsk<T> : IDisposable
{
    private readonly TimeProvider _clock;

    private readonly Func<Func<Task>, Task> _onTheScreen;

    private readonly Func<T, Task> _shown;

    private readonly Func<Exception, Task>? _failed;

    private ITimer? _pending;
    private CancellationTokenSource? _asking;

    /// <param name="clock">The clock the pause is measured on.</param>
    /// <param name="interval">How long the asking must pause before the question goes.</param>
    /// <param name="onTheScreen">What an answer is shown on, since the clock runs on no one's thread.</param>
    /// <param name="shown">Shows an answer.</param>
    /// <param name="failed">Tells of a question that failed; without it the failure is thrown to whoever awaits it.</param>
    public SpacedAsk(
        TimeProvider clock,
        TimeSpan interval,
        Func<Func<Task>, Task> onTheScreen,
        Func<T, Task> shown,
        Func<Exception, Task>? failed = null)
    {
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(onTheScreen);
        ArgumentNullException.ThrowIfNull(shown);
        ArgumentOutOfRangeException.ThrowIfLessThan(interval, TimeSpan.Zero);

        _clock = clock;
        Interval = interval;
        _onTheScreen = onTheScreen;
        _shown = shown;
        _failed = failed;
    }

    /// <summary>How long the asking must pause before the question goes.</summary>
    public TimeSpan Interval { get; }

    /// <summary>Whether a question waits out its pause or is still out.</summary>
    public bool Pending => _pending is not null || _asking is not null;

    /// <summary>Asks <paramref name="ask" /> once nothing else has been asked for <see cref="Interval" />.</summary>
    public void Ask(Func<CancellationToken, Task<T>> ask)
    {
        ArgumentNullException.ThrowIfNull(ask);

        Stop();
        _pending = _clock.CreateTimer(
            _ => _ = _onTheScreen(() => NowAsync(ask)),
            null,
            Interval,
            Timeout.InfiniteTimeSpan);
    }

    /// <summary>Asks <paramref name="ask" /> at once, dropping whatever waits or is out.</summary>
    public async Task NowAsync(Func<CancellationToken, Task<T>> ask)
    {
        ArgumentNullException.ThrowIfNull(ask);

        Stop();
        var asking = new CancellationTokenSource();
        _asking = asking;

        try
        {
            var answer = await ask(asking.Token);

            // A newer question, or a stop, took the place of this one while it was out.
            if (asking.IsCancellationRequested)
            {
                return;
            }

            Done(asking);
            await _shown(answer);
        }
        catch (OperationCanceledException) when (asking.IsCancellationRequested)
        {
        }
        catch (Exception failure) when (_failed is not null && !asking.IsCancellationRequested)
        {
            Done(asking);
            await _failed(failure);
        }
        finally
        {
            Done(asking);
        }
    }

    /// <summary>Drops the question that waits and cancels the one that is out.</summary>
    public void Stop()
    {
        _pending?.Dispose();
        _pending = null;

        if (_asking is { } asking)
        {
            _asking = null;
            asking.Cancel();
        }
    }

    /// <summary>Stops.</summary>
    public void Dispose() => Stop();

    private void Done(CancellationTokenSource asking)
    {
        if (ReferenceEquals(_asking, asking))
        {
            _asking = null;
        }
    }
}
