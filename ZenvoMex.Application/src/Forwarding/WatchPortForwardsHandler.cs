using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Forwarding;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Forwarding;

/// <summary>
/// Carries each change to the set of active port-forwards: the full list as it now stands, and — when a
/// forward's tunnel drops under it — a notification for that forward and what became of it. The moment
/// it comes alive the whole set comes too, so the handler simply waits for a change and reads.
/// </summary>
/// <remarks>
/// A drop lingers inside <see cref="GatheredPortForwardLosses"/> for a short while before it's handed
/// over, in case the same stream comes back within that time. Each answer is the whole current set
/// along with whatever notifications have come due by then.
/// </remarks>
internal sealed class WatchPortForwardsHandler(ActivePortForwards forwards, TimeProvider time, ILogger<WatchPortForwardsHandler> log)
    : IStreamQueryHandler<WatchPortForwards, WatchedPortForwards>
{
    public async IAsyncEnumerable<WatchedPortForwards> Handle(WatchPortForwards query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        // Capacity one with DropWrite makes wakeups coalesce: many changes while a reply is
        // consumed leave one pending signal, and writers never block. Nothing is missed, since
        // each reply reads the whole set.
        var changed = Channel.CreateBounded<bool>(new BoundedChannelOptions(1)
        {
            FullMode = BoundedChannelFullMode.DropWrite
        });

        // Losses are held for a moment before they're handed over, in case the same stream comes back.
        // Each gathered loss wakes the handler too, so it isn't left holding one when nothing else has
        // changed.
        using var lost = new GatheredPortForwardLosses(time, () => changed.Writer.TryWrite(true), log);

        void OnChanged() => changed.Writer.TryWrite(true);

        // Subscribed before the first snapshot is read, so a change landing between it and the
        // loop still leaves a signal.
        forwards.Changed += OnChanged;
        forwards.Lost += lost.Gather;
        try
        {
            yield return new WatchedPortForwards { Forwards = forwards.All };

            while (await changed.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // The signal is taken before the set is read, so a change during the yield signals
                // again instead of being swallowed.
                changed.Reader.TryRead(out _);
                yield return new WatchedPortForwards { Forwards = forwards.All, Lost = lost.TakeDue() };
            }
        }
        finally
        {
            forwards.Changed -= OnChanged;
            forwards.Lost -= lost.Gather;
        }
    }
}
