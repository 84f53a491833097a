using Jalronor.Sdk.Desktop.Lifetime;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// Records the timelines of the open cluster windows: it starts one <see cref="TimelineRecorder"/> per window while it is
/// open and stops it when the window closes, so a record of what each cluster did is written from opening to opening.
/// </summary>
internal sealed class TimelineRecorders : IAsyncDisposable, IDisposable
{
    private readonly IClusterObservations _observations;
    private readonly RecentInspections _recent;
    private readonly ITimelineStore _store;
    private readonly TimelineRecordingHolders _holders;
    private readonly TimeProvider _time;
    private readonly IDesktopLifetime _lifetime;
    private readonly ILogger<TimelineRecorder> _log;

    private readonly Lock _gate = new();
    private readonly HashSet<string> _open = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string?> _namespaces = new(StringComparer.Ordinal);
    private readonly Dictionary<string, TimelineRecorder> _recorders = new(StringComparer.Ordinal);

    // The guard that writes the timelines before the application closes, held while any window is open.
    private IDisposable? _guard;

    /// <summary>Initializes a new instance of the <see cref="TimelineRecorders"/> class.</summary>
    /// <param name="observations">Gets the source of the cluster's state.</param>
    /// <param name="recent">Gets the state of the recent past of the clusters.</param>
    /// <param name="store">Gets the store of the timelines.</param>
    /// <param name="holders">Gets the hand-over of the recordings between the windows.</param>
    /// <param name="time">Gets the source of the time of day.</param>
    /// <param name="lifetime">Gets the application's lifetime, whose close guard writes the timelines.</param>
    /// <param name="log">Gets where what is not done is written down.</param>
    public TimelineRecorders(IClusterObservations observations, RecentInspections recent, ITimelineStore store, TimelineRecordingHolders holders, TimeProvider time, IDesktopLifetime lifetime, ILogger<TimelineRecorder> log)
    {
        _observations = observations;
        _recent = recent;
        _store = store;
        _holders = holders;
        _time = time;
        _lifetime = lifetime;
        _log = log;
    }

    /// <summary>Starts recording the timeline of the cluster of the opening, when its window is open.</summary>
    /// <param name="context">Gets the context of the cluster's window.</param>
    /// <param name="namespace">Gets the name of the namespace of the cluster's window.</param>
    public void Start(string context, string? @namespace)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The store is resumed before the duplicate check, even for a context that is already
        // open.
        _store.Resume(context);
        lock (_gate)
        {
            // A second Start for a context already open does nothing; Stop is matched only to the
            // first.
            if (!_open.Add(context))
            {
                return;
            }

            _namespaces[context] = @namespace;

            // The first open window adds the guard that writes the timelines before the application closes; the
            // last one to close removes it.
            _guard ??= _lifetime.AddCloseGuard(WriteBeforeTheEndAsync);
        }

        // Only the window that holds the cluster records it; another window of the same cluster
        // gets the recording when that one is released.
        if (_holders.Hold(context, this))
        {
            Record(context);
        }
    }

    /// <summary>Stops recording the timeline of the cluster of the opening, when its window closes.</summary>
    /// <param name="context">Gets the context of the cluster's window.</param>
    /// <param name="cancellationToken">Gets the token the writing of the timeline is limited by.</param>
    /// <returns>A task that completes when the timeline is written.</returns>
    public async Task StopAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        TimelineRecorder? recorder;
        IDisposable? guard = null;
        lock (_gate)
        {
            if (!_open.Remove(context))
            {
                return;
            }

            _recorders.Remove(context, out recorder);
            _namespaces.Remove(context);
            if (_open.Count == 0)
            {
                guard = _guard;
                _guard = null;
            }
        }

        // The guard is disposed of outside the lock.
        guard?.Dispose();
        await LetGoAsync(context, recorder, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        foreach (var (context, recorder) in Taken())
        {
            await LetGoAsync(context, recorder, CancellationToken.None).ConfigureAwait(false);
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // The recorders are halted without waiting for their writes, and each cluster is handed to its next holder.
        foreach (var (context, recorder) in Taken())
        {
            recorder?.Halt();
            _holders.Release(context, this)?.Record(context);
        }
    }

    private void Record(string context)
    {
        TimelineRecorder recorder;
        string? @namespace;
        lock (_gate)
        {
            // A recording handed over after the window closed, or one already running, is not
            // started again.
            if (!_open.Contains(context) || _recorders.ContainsKey(context))
            {
                return;
            }

            recorder = new TimelineRecorder(context, _observations, _recent, _store, _time, _log);
            _recorders[context] = recorder;
            @namespace = _namespaces.GetValueOrDefault(context);
        }

        // The recorder is started outside the lock because Start begins the observation.
        recorder.Start(@namespace);
    }

    // Stops the recorder, then hands the cluster's recording over to its next holder, even when stopping fails.
    private async Task LetGoAsync(string context, TimelineRecorder? recorder, CancellationToken cancellationToken)
    {
        try
        {
            if (recorder is not null)
            {
                await recorder.StopAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // The release happens even when stopping fails, so the next window of the same cluster
            // is not left without a recording.
            _holders.Release(context, this)?.Record(context);
        }
    }

    private async Task<bool> WriteBeforeTheEndAsync(CancellationToken cancellationToken)
    {
        string[] open;
        lock (_gate)
        {
            // The contexts are copied under the lock, so the writes run without holding it.
            open = [.. _open];
        }

        // One at a time; a write that fails is logged and the next is written.
        foreach (var context in open)
        {
            await TimelineRecorder.FlushAsync(_store, context, _log, cancellationToken).ConfigureAwait(false);
        }

        // Returning true lets the application close even when some writes failed.
        return true;
    }

    private List<(string Context, TimelineRecorder? Recorder)> Taken()
    {
        IDisposable? guard;
        List<(string Context, TimelineRecorder? Recorder)> taken;
        lock (_gate)
        {
            // An open context may have no recorder while another instance holds the cluster; that
            // entry is still released.
            taken = [.. _open.Select(context => (context, _recorders.GetValueOrDefault(context)))];
            _open.Clear();
            _namespaces.Clear();
            _recorders.Clear();
            guard = _guard;
            _guard = null;
        }

        // The guard is disposed of outside the lock, as in StopAsync.
        guard?.Dispose();
        return taken;
    }
}
