using System.Runtime.CompilerServices;
using ZenvoMex.Application.Timeline;

namespace ZenvoMex.Infrastructure.Kubernetes;

// One consumer's mailbox over the shared watch. Each object keeps its place while it waits
// to be heard (an object removed and re-added is heard where it was first seen), only the
// latest observation of that object is read (the next state gets it back in order),
// and an object gone before anyone heard it never appears.
internal sealed class ObservationMailbox
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, LinkedListNode<TimelineObservation>> _waiting =
        new(StringComparer.Ordinal);
    private readonly LinkedList<TimelineObservation> _order = new();
    /// <summary>
    /// Holds the names whose latest read was a present state. Those objects were heard, so a later
    /// removal has to be delivered too.
    /// </summary>
    private readonly HashSet<string> _read = new(StringComparer.Ordinal);
    // The delivery boundary observes between connections, so only the consumer's own
    // reader waits here; the lock keeps the wait safe against a connecting thread.
    private TaskCompletionSource? _told;

    // The observations still waiting to be read: what the next stop hands over at once.
    public int Waiting
    {
        get
        {
            lock (_gate)
            {
                return _order.Count;
            }
        }
    }

    public void Tell(TimelineObservation observation)
    {
        ArgumentNullException.ThrowIfNull(observation);
        TaskCompletionSource? answered;
        lock (_gate)
        {
            var name = observation.State.Key;
            if (!_waiting.TryGetValue(name, out var held))
            {
                // First sight of the name: it joins the end of the line, and that position is the
                // one it keeps.
                _waiting[name] = _order.AddLast(observation);
            }
            else if (observation.Gone && !held.Value.Gone && !_read.Contains(name))
            {
                // Waiting to be heard and gone before anyone was told: it never happened.
                _order.Remove(held);
                // Dropping the entry lets a later re-add enter fresh at the back of the line.
                _waiting.Remove(name);
            }
            else
            {
                // Changed again or gone again while waiting: the latest state supersedes
                // the earlier one, and its place in line is kept.
                held.Value = observation is { Gone: false, Baseline: false }
                    && held.Value is { Gone: false, Baseline: true }
                    ? observation with { Baseline = true }
                    : observation;
            }

            // The waiter is taken under the lock but released outside it, so continuations never
            // run while the lock is held.
            answered = _told;
            _told = null;
        }

        // RunContinuationsAsynchronously, set where the source is created, keeps the reader from
        // resuming on this thread.
        answered?.TrySetResult();
    }

    public async IAsyncEnumerable<TimelineObservation> ReadAllAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        while (true)
        {
            TimelineObservation? next = null;
            TaskCompletionSource? waiting = null;
            lock (_gate)
            {
                if (_order.First is { } node)
                {
                    next = node.Value;
                    var name = next.State.Key;
                    _order.RemoveFirst();
                    _waiting.Remove(name);
                    // A delivered removal clears the name; a delivered present state marks it as
                    // heard for the gone check in Tell.
                    if (next.Gone)
                    {
                        _read.Remove(name);
                    }
                    else
                    {
                        _read.Add(name);
                    }
                }
                else
                {
                    // The same source is reused while no Tell has arrived, so repeated empty
                    // checks never orphan an earlier waiter.
                    waiting = _told ??= new TaskCompletionSource(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }

            if (next is not null)
            {
                yield return next;
            }
            else
            {
                // After a wake the loop looks again under the lock; the wake only says something
                // may be waiting. Cancellation ends the enumeration with an exception.
                await waiting!.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
