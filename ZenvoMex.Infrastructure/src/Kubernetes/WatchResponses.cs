using System.Collections.Concurrent;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>Response bodies fetched while a watch is entered (an AsyncLocal tags it) are held by
///          that watch and disposed when it ends; a body arriving after its watch has ended is
///          disposed at once. <see cref="HeldOpen"/> lists the request URIs still held.</summary>
internal sealed class WatchResponses : DelegatingHandler
{
    private static readonly AsyncLocal<Held?> TheWatch = new();

    private readonly ConcurrentDictionary<HttpContent, Uri> _open = new();

    internal IReadOnlyList<Uri> HeldOpen => [.. _open.Values];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Read before the await, so the body is tagged with the watch that was current when the
        // request started.
        var watch = TheWatch.Value;
        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (watch is not null)
        {
            var body = response.Content;
            // Recorded before Keep, so a watch that has already ended removes this entry again at
            // once.
            _open[body] = request.RequestUri!;
            watch.Keep(body, () => _open.TryRemove(body, out _));
        }

        return response;
    }

    internal sealed class Held : IDisposable
    {
        // One lock holds the flag and the bodies together; the bodies are disposed after it is released.
        private readonly Lock _lock = new();
        private readonly List<(HttpContent Body, Action Closed)> _bodies = [];

        private bool _ended;

        public IDisposable Enter()
        {
            // Enter and the Dispose of its result should pair in the same async flow; disposing in
            // another flow sets that flow's value instead.
            var before = TheWatch.Value;
            TheWatch.Value = this;

            return new Leaving(before);
        }

        internal void Keep(HttpContent body, Action closed)
        {
            using (_lock.EnterScope())
            {
                if (!_ended)
                {
                    _bodies.Add((body, closed));
                    return;
                }
            }

            body.Dispose();
            closed();
        }

        public void Dispose()
        {
            (HttpContent Body, Action Closed)[] held;

            using (_lock.EnterScope())
            {
                // Once set, a later Keep disposes its body itself instead of adding it to a list
                // that is never drained again.
                _ended = true;
                held = _bodies.ToArray();
                _bodies.Clear();
            }

            // Disposed outside the lock so that a slow body disposal never blocks a concurrent
            // Keep.
            foreach (var (body, closed) in held)
            {
                body.Dispose();
                closed();
            }
        }

        /// <summary>Watches nest: the previous one is restored, not cleared, on the way out.</summary>
        private sealed class Leaving(Held? before) : IDisposable
        {
            public void Dispose() => TheWatch.Value = before;
        }
    }
}
