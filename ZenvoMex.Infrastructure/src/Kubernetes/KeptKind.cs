/*
 * Keeps an in-memory copy of one kind of Kubernetes object: Follow starts a background loop that
 * lists the objects, then watches from the listing's resource version and applies each event to a
 * map keyed by namespace and name. Readers either await a listing through ReadAsync or subscribe
 * through ChangesAsync, which gets a full snapshot and then each change over its own channel. All
 * shared state sits behind _gate, and followers are told while it is held, so each sees changes in
 * the order they were applied. An overtaken watch makes the loop relist, other failures retry
 * after a doubling pause, and a 403 or 404 lets the kind go for good.
 */
using System.Threading.Channels;
using k8s;
using k8s.Autorest;
using k8s.Models;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Kubernetes;

// One kind of Kubernetes object, caught by a hand-written list/watch
// loop.
internal sealed class KeptKind<TItem> where TItem : class, IKubernetesObject<V1ObjectMeta>
{
    private readonly Func<CancellationToken, Task<LeanListing<TItem>>> _list;
    private readonly Func<string, Action<Exception>, CancellationToken, IAsyncEnumerable<(WatchEventType Type, TItem Item)>> _watch;
    private readonly TimeProvider _time;
    private readonly string _context;
    private readonly ILogger _log;
    private readonly CancellationToken _stopping;
    private readonly Lock _gate = new();
    private readonly Dictionary<(string? Namespace, string Name), TItem> _items = [];
    /// <summary>
    /// One writer per ChangesAsync caller; each receives every change from Tell until it is
    /// removed, released or completed.
    /// </summary>
    private readonly List<ChannelWriter<KeptChange<TItem>>> _followers = [];
    private KeptState _state;
    private string? _version;
    private bool _truncated;
    /// <summary>
    /// Status code from the refusal, kept so later subscribers are told at once why nothing
    /// follows.
    /// </summary>
    private int _letGo;
    /// <summary>
    /// Completed and replaced whenever a listing lands or the kind stops filling; ReadAsync awaits
    /// whichever instance is current.
    /// </summary>
    private TaskCompletionSource _filled = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public KeptKind(
        string name,
        Func<CancellationToken, Task<LeanListing<TItem>>> list,
        Func<string, Action<Exception>, CancellationToken, IAsyncEnumerable<(WatchEventType Type, TItem Item)>> watch,
        TimeProvider time,
        string context,
        ILogger log,
        CancellationToken stopping)
    {
        Name = name;
        _list = list;
        _watch = watch;
        _time = time;
        _context = context;
        _log = log;
        _stopping = stopping;
    }

    public string Name { get; }

    public bool Followed
    {
        // Stays true after the loop stops, because Stopped and LetGo never return the state to
        // Idle.
        get { lock (_gate) { return _state != KeptState.Idle; } }
    }

    // Starts the list/watch loop.  Once.  Returns before the listing is done.
    public void Follow()
    {
        lock (_gate)
        {
            // Only an Idle kind starts, so repeated calls from ChangesAsync start at most one
            // loop.
            if (_state != KeptState.Idle || _stopping.IsCancellationRequested) return;
            _state = KeptState.Filling;
        }

        // Fire and forget; FollowLoggedAsync logs any failure that escapes the loop.
        _ = Task.Run(FollowLoggedAsync);
    }

    // The current listing, once filled.  Null when the cluster refused it.
    public async Task<KeptList<TItem>?> ReadAsync(CancellationToken cancellationToken)
    {
        Task filled;
        lock (_gate)
        {
            if (_state == KeptState.Kept) return Snapshot();
            // Idle, Retrying and LetGo give null without waiting; ReadAsync never starts the loop
            // itself.
            if (_state != KeptState.Filling) return null;
            filled = _filled.Task;
        }

        await filled.WaitAsync(cancellationToken).ConfigureAwait(false);

        // Checked again because the wait also ends on a retry, a refusal or a stop, each of which
        // leaves no listing.
        lock (_gate) { return _state == KeptState.Kept ? Snapshot() : null; }
    }

    public async IAsyncEnumerable<KeptChange<TItem>> ChangesAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var channel = Channel.CreateUnbounded<KeptChange<TItem>>(
            new UnboundedChannelOptions { SingleReader = true, SingleWriter = true });

        lock (_gate)
        {
            // Writing the snapshot and registering under one lock means no change can slip between
            // them; a Filling or Idle kind sends the snapshot later through Listed.
            if (_state == KeptState.Kept) channel.Writer.TryWrite(KeptChange<TItem>.Listed(Snapshot()));
            else if (_state == KeptState.LetGo) { channel.Writer.TryWrite(KeptChange<TItem>.Released(_letGo)); channel.Writer.TryComplete(); }
            if (_state is not KeptState.LetGo) _followers.Add(channel.Writer);
        }

        // Starts the loop if nothing has yet; a released kind stays released.
        Follow();

        try
        {
            await foreach (var change in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                yield return change;
        }
        finally
        {
            // Runs when the consumer stops enumerating or is cancelled, so no more changes are
            // queued for it.
            lock (_gate) _followers.Remove(channel.Writer);
        }
    }

    private async Task FollowLoggedAsync()
    {
        try
        {
            await FollowAsync().ConfigureAwait(false);
        }
        catch (Exception failure)
        {
            BackgroundLog.FollowingFailed(_log, Name, _context, failure);
        }
    }

    private async Task FollowAsync()
    {
        var pause = TheFirstPause;

        try
        {
            while (!_stopping.IsCancellationRequested)
            {
                try
                {
                    Listed(await _list(_stopping).ConfigureAwait(false));
                    // A successful listing resets the backoff, so the next failure waits 2 seconds
                    // again.
                    pause = TheFirstPause;

                    var version = Version();

                    // A watch that ends cleanly is reopened from the last version it saw; null
                    // means the version is too old and the outer loop relists.
                    while (await WatchAsync(version, _stopping).ConfigureAwait(false) is { } next)
                    {
                        version = next;
                    }

                    // Stays Filling without completing _filled, so ReadAsync callers wait through
                    // the relist for the fresh listing.
                    Refill(KeptState.Filling);
                }
                catch (OperationCanceledException) when (_stopping.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpOperationException refusal) when (refusal.Response.StatusCode is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound)
                {
                    LetGo((int)refusal.Response.StatusCode);
                    return;
                }
                catch (Exception)
                {
                    // Retrying completes _filled, so pending ReadAsync calls return null rather
                    // than wait out the pause.
                    Refill(KeptState.Retrying);

                    try
                    {
                        await Task.Delay(pause, _time, _stopping).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    // Doubles the pause up to the cap: 2, 4, 8, 16, 32, then 60 seconds on every
                    // later failure.
                    pause = pause * 2 > TheLongestPause ? TheLongestPause : pause * 2;

                    // Back to Filling before relisting, so ReadAsync waits again instead of
                    // returning null.
                    lock (_gate) _state = KeptState.Filling;
                }
            }
        }
        finally
        {
            Stopped();
        }
    }

    // Null once the watch has been overtaken by the cluster.
    private async Task<string?> WatchAsync(string version, CancellationToken cancellationToken)
    {
        KubernetesException? written = null;
        using var held = new WatchResponses.Held();

        IAsyncEnumerator<(WatchEventType Type, TItem Item)> watch;
        ValueTask<bool> first;

        using (held.Enter())
        {
            // Only the first KubernetesException reported through the callback is kept; it is
            // judged after the stream ends.
            watch = _watch(version, failure => { if (failure is KubernetesException kubernetes && written is null) written = kubernetes; }, cancellationToken).GetAsyncEnumerator(cancellationToken);
            first = watch.MoveNextAsync();
        }

        try
        {
            bool more;

            try
            {
                more = await first.ConfigureAwait(false);
            }
            catch (HttpOperationException refusal) when (refusal.Response.StatusCode == System.Net.HttpStatusCode.Gone)
            {
                // 410 Gone on the first step means the resource version has expired, so the caller
                // relists.
                return null;
            }

            while (more)
            {
                var (type, item) = watch.Current;
                // Every event, bookmarks included, moves the version forward when it carries one.
                version = item?.Metadata?.ResourceVersion ?? version;

                if (item is not null && type is WatchEventType.Added or WatchEventType.Modified or WatchEventType.Deleted)
                {
                    Changed(type, item, version);
                }
                else
                {
                    // Other events change no object but still record the version to resume from.
                    lock (_gate) _version = version;
                }

                more = await watch.MoveNextAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            await watch.DisposeAsync().ConfigureAwait(false);
        }

        if (written is not null)
        {
            // A 410 reported mid-stream also means relist; any other error is thrown and handled
            // as a retryable failure.
            if (written.Status?.Code == 410) return null;

            throw new InvalidOperationException(written.Status?.Message ?? written.Message);
        }

        return version;
    }

    private void Listed(LeanListing<TItem> listing)
    {
        TaskCompletionSource fill;
        lock (_gate)
        {
            _items.Clear();
            // The map is rebuilt from scratch; if two items share a key, the later one wins.
            foreach (var item in listing.Items) _items[KeyOf(item)] = item;
            _version = listing.Version ?? string.Empty;
            _truncated = listing.Truncated;
            _state = KeptState.Kept;

            fill = _filled;
            // Swapped before completion so any later wait uses a fresh task rather than one
            // already done.
            _filled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            Tell(KeptChange<TItem>.Listed(Snapshot()));
        }

        // Completed outside the lock; continuations run asynchronously anyway.
        fill.TrySetResult();
    }

    private void Changed(WatchEventType type, TItem item, string version)
    {
        // The stored item and the one sent to followers both lack managed fields; the incoming
        // object itself is altered.
        item.Metadata.ManagedFields = null;

        lock (_gate)
        {
            if (type == WatchEventType.Deleted) _items.Remove(KeyOf(item));
            else _items[KeyOf(item)] = item;
            _version = version;

            Tell(type == WatchEventType.Deleted ? KeptChange<TItem>.Gone(item) : KeptChange<TItem>.Changed(item));
        }
    }

    private void Refill(KeptState state)
    {
        TaskCompletionSource? replaced = null;

        lock (_gate)
        {
            _state = state;

            // Only a retry releases waiters; a relist leaves them for the next Listed call.
            if (state == KeptState.Retrying)
            {
                replaced = _filled;
                _filled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        replaced?.TrySetResult();
    }

    private void LetGo(int status)
    {
        TaskCompletionSource fill;
        ChannelWriter<KeptChange<TItem>>[] followers;

        lock (_gate)
        {
            _state = KeptState.LetGo;
            _letGo = status;
            _items.Clear();

            fill = _filled;
            // Followers are detached so a later Tell cannot reach them, then released and
            // completed outside the lock.
            followers = _followers.ToArray();
            _followers.Clear();
        }

        foreach (var follower in followers)
        {
            follower.TryWrite(KeptChange<TItem>.Released(status));
            follower.TryComplete();
        }

        fill.TrySetResult();
    }

    private void Stopped()
    {
        TaskCompletionSource fill;
        ChannelWriter<KeptChange<TItem>>[] followers;

        lock (_gate)
        {
            // A stopped loop looks like Retrying, so ReadAsync returns null and Follow cannot
            // restart it; a refusal keeps LetGo.
            if (_state != KeptState.LetGo) _state = KeptState.Retrying;

            fill = _filled;
            followers = _followers.ToArray();
            _followers.Clear();
        }

        // Completed without a Released change, unlike LetGo.
        foreach (var follower in followers) follower.TryComplete();

        fill.TrySetResult();
    }

    private void Tell(KeptChange<TItem> change)
    {
        // Callers hold _gate; writes to an unbounded channel fail only once it is completed.
        foreach (var follower in _followers) follower.TryWrite(change);
    }

    private string Version()
    {
        // An empty version is what the watch gets when a listing carried none.
        lock (_gate) return _version ?? string.Empty;
    }

    /// <summary>
    /// Copies the values into a new list; callers hold _gate.
    /// </summary>
    private KeptList<TItem> Snapshot() => new()
    {
        Items = [.. _items.Values],
        Version = _version,
        Truncated = _truncated,
    };

    /// <summary>
    /// Cluster-scoped objects have no namespace, so their key has a null first part.
    /// </summary>
    private static (string? Namespace, string Name) KeyOf(TItem item) => (item.Metadata.NamespaceProperty, item.Metadata.Name);

    /// <summary>
    /// Idle before Follow, Filling while listing or relisting, Kept once a listing is held,
    /// Retrying during a pause or after stopping, LetGo after a 403 or 404.
    /// </summary>
    private enum KeptState { Idle, Filling, Kept, Retrying, LetGo }

    internal static readonly TimeSpan TheFirstPause = TimeSpan.FromSeconds(2);
    internal static readonly TimeSpan TheLongestPause = TimeSpan.FromMinutes(1);
}
