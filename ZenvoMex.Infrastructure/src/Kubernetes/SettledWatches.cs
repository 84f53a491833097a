using System.Runtime.CompilerServices;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>Watch redeliveries that change nothing, keyed by namespace and name. A Modified event
///          whose state, as the caller projects it, equals the last state seen for that resource
///          becomes a bookmark at its version, so the version still moves on. Deletion clears the
///          state; events without a snapshot pass.</summary>
internal static class SettledWatches
{
    public static async IAsyncEnumerable<ResourceEvent> Of(
        IAsyncEnumerable<ResourceEvent> events,
        Func<ResourceSnapshot, object> state,
        [EnumeratorCancellation] CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(events);
        ArgumentNullException.ThrowIfNull(state);

        // Grows by one entry per live resource and shrinks only on Deleted events, for as long as
        // the stream runs.
        var held = new Dictionary<(string Namespace, string Name), object>();

        await foreach (var change in events.WithCancellation(token).ConfigureAwait(false))
        {
            var snapshot = change.Snapshot;

            if (snapshot is null)
                yield return change;
            else if (change.Kind == ResourceEventKind.Deleted)
            {
                // A deleted resource that comes back starts fresh, so its first Modified event
                // passes through rather than being compared with the state it had before deletion.
                held.Remove((snapshot.Namespace, snapshot.Name));

                yield return change;
            }
            else
            {
                var key = (snapshot.Namespace, snapshot.Name);
                var value = state(snapshot);

                // Only Modified events collapse; an Added event always passes and resets the held
                // state, so a relist re-announces every resource. The projected values must
                // override Equals, or no event is ever a repeat.
                if (change.Kind == ResourceEventKind.Modified && held.TryGetValue(key, out var previous) && previous.Equals(value))
                    yield return ResourceEvent.Bookmark(change.Version);
                else
                {
                    held[key] = value;
                    yield return change;
                }
            }
        }
    }
}
