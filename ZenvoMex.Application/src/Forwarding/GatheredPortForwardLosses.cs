namespace ZenvoMex.Application.Forwarding;

using ZenvoMex.Contracts.Forwarding;
using Microsoft.Extensions.Logging;

/// <summary>The forwards that could not be kept, told to whoever follows the forwards of the window, many at a time.</summary>
/// <remarks>
/// <para>
/// Forwards the operating system takes from under their own feet are lost one after another; a window that follows them one at
/// a time is interrupted for every single one and often not once at all, because it followed them while they were standing.
/// </para>
/// <para>
/// <see cref="Gather"/> files what was lost and starts the interval at its first closing. When it lapses, what was filed is
/// told to whoever asked — idle while there is nothing lost — and anything filed while that is happening waits for the next
/// interval, so a window is never handed the same loss twice.
/// </para>
/// <para>
/// <see cref="Dispose"/> stops the interval: a host that ceases is told nothing, so no forward an operation already holds may
/// still reach it.
/// </para>
/// </remarks>
internal sealed partial class GatheredPortForwardLosses(TimeProvider time, Action due, ILogger log) : IDisposable
{
    private readonly Lock _gate = new();

    private readonly List<LostPortForward> _gathered = [];

    private List<LostPortForward> _due = [];

    private ITimer? _interval;

    private bool _gone;

    /// <summary>Files a tunnel's own account of its end together with why it may not be meant.</summary>
    public void Gather(ActivePortForward forward, PortForwardRefusal refusal)
    {
        lock (_gate)
        {
            if (_gone)
            {
                return;
            }

            _gathered.Add(new LostPortForward { Forward = forward, Refusal = refusal });

            // Only the first loss since the last lapse starts the timer; later ones join it, so
            // one notice covers a burst and no timer runs while nothing is lost.
            _interval ??= time.CreateTimer(
                _ => Due(),
                state: null,
                ActivePortForwards.NoticeInterval,
                Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>The forwards gathered since the last interval that came due; the empty answer when there are none.</summary>
    public IReadOnlyList<LostPortForward> TakeDue()
    {
        lock (_gate)
        {
            if (_due.Count == 0)
            {
                // A fresh empty answer leaves the due list untouched.
                return [];
            }

            var due = _due;
            _due = [];
            // The list is handed over whole and replaced, so a caller never shares it with later
            // losses and nothing taken is returned twice.
            return due;
        }
    }

    /// <summary>Stops the interval: nothing a tunnel lost any longer reaches the one told of it.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _gone = true;
            _interval?.Dispose();
            _interval = null;
        }
    }

    /// <summary>The interval lapsed: what was gathered becomes due and whoever asked is told once, never twice.</summary>
    private void Due()
    {
        int lost;

        lock (_gate)
        {
            // The one-shot timer is dropped under the lock, so the next Gather starts a fresh
            // interval rather than joining one that has already fired.
            _interval?.Dispose();
            _interval = null;

            // After Dispose nothing more is moved to due and nobody is told, even if the timer
            // fired just before it was stopped.
            if (_gone)
            {
                return;
            }

            // Gathered losses join those not yet taken, so a notice whose TakeDue never came
            // carries them again with the next ones.
            _due.AddRange(_gathered);
            _gathered.Clear();
            lost = _due.Count;
        }

        // The callback runs outside the lock so it may call TakeDue on this same object without
        // deadlocking.
        try
        {
            due();
        }
        catch (Exception failure)
        {
            // A failing callback is only logged: it runs on the timer, where an exception would
            // have nobody to catch it.
            NotTold(log, lost, failure);
        }
    }

    /// <summary>Telling whoever was asked failed; the losses stay due and are told once more with the next ones.</summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "The {Lost} forwards that failed could not be told to whoever follows the forwards of the window; they stay due.")]
    private static partial void NotTold(ILogger log, int lost, Exception failure);
}
