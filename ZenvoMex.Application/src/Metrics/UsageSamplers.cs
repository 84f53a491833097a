using Jalronor.Sdk.Desktop.Lifetime;
using ZenvoMex.Domain.Metrics;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// Samples the usage of the open clusters: while a cluster's window is open, its usage is read every
/// <see cref="UsageHistory.SampleInterval"/> and folded into its history, so the history can be drawn where no Prometheus
/// serves it. Only the window that holds a cluster samples it; the next window takes over when that one closes.
/// </summary>
internal sealed partial class UsageSamplers : IAsyncDisposable, IDisposable
{
    private readonly IClusterMetrics _metrics;
    private readonly IUsageHistoryStore _store;
    private readonly UsageSamplingHolders _holders;
    private readonly TimeProvider _time;
    private readonly IDesktopLifetime _lifetime;
    private readonly ILogger<UsageSamplers> _log;

    private readonly Lock _gate = new();
    private readonly HashSet<string> _open = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (CancellationTokenSource Stopping, Task Sampling)> _sampling = new(StringComparer.Ordinal);

    // The guard that writes the histories before the application closes, held while any window is open.
    private IDisposable? _guard;

    public UsageSamplers(IClusterMetrics metrics, IUsageHistoryStore store, UsageSamplingHolders holders, TimeProvider time, IDesktopLifetime lifetime, ILogger<UsageSamplers> log)
    {
        _metrics = metrics;
        _store = store;
        _holders = holders;
        _time = time;
        _lifetime = lifetime;
        _log = log;
    }

    /// <summary>Starts sampling the usage of the cluster of <paramref name="context"/>, when its window is open.</summary>
    public void Start(string context)
    {
        ArgumentNullException.ThrowIfNull(context);

        _store.Resume(context);
        lock (_gate)
        {
            // A second Start for a context already open does nothing.
            if (!_open.Add(context))
            {
                return;
            }

            _guard ??= _lifetime.AddCloseGuard(WriteBeforeTheEndAsync);
        }

        if (_holders.Hold(context, this))
        {
            Sample(context);
        }
    }

    /// <summary>Stops sampling the cluster of <paramref name="context"/>, when its window closes, and writes its history.</summary>
    public async Task StopAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        IDisposable? guard = null;
        (CancellationTokenSource Stopping, Task Sampling) sampling;
        lock (_gate)
        {
            if (!_open.Remove(context))
            {
                return;
            }

            _sampling.Remove(context, out sampling);
            if (_open.Count == 0)
            {
                guard = _guard;
                _guard = null;
            }
        }

        guard?.Dispose();
        await LetGoAsync(context, sampling, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        foreach (var (context, sampling) in Taken())
        {
            await LetGoAsync(context, sampling, CancellationToken.None).ConfigureAwait(false);
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // The sampling is halted without waiting for its writes, and each cluster is handed to its next holder.
        foreach (var (context, sampling) in Taken())
        {
            sampling.Stopping?.Cancel();
            _holders.Release(context, this)?.Sample(context);
        }
    }

    private void Sample(string context)
    {
        lock (_gate)
        {
            // A sampling handed over after the window closed, or one already running, is not started again.
            if (!_open.Contains(context) || _sampling.ContainsKey(context))
            {
                return;
            }

            var stopping = new CancellationTokenSource();
            _sampling[context] = (stopping, Task.Run(() => SampleAsync(context, stopping.Token)));
        }
    }

    /// <summary>Reads the usage every sample interval and folds it into the history, until stopped.</summary>
    private async Task SampleAsync(string context, CancellationToken cancellationToken)
    {
        try
        {
            var history = await _store.ReadAsync(context, cancellationToken).ConfigureAwait(false);
            while (true)
            {
                var reading = await _metrics.ReadAsync(context, null, cancellationToken).ConfigureAwait(false);
                // A reading that failed leaves a gap; the next one is tried at the next interval.
                if (reading.Snapshot is { } snapshot)
                {
                    history.Record(snapshot);
                    await _store.WriteAsync(context, history, cancellationToken).ConfigureAwait(false);
                }

                await Task.Delay(UsageHistory.SampleInterval, _time, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A stop is not a failure.
        }
        catch (Exception failure)
        {
            Failed(_log, context, failure);
        }
    }

    // Stops the sampling and writes the history, then hands the cluster's sampling over to its next holder.
    private async Task LetGoAsync(string context, (CancellationTokenSource? Stopping, Task? Sampling) sampling, CancellationToken cancellationToken)
    {
        try
        {
            if (sampling.Stopping is { } stopping)
            {
                await stopping.CancelAsync().ConfigureAwait(false);
                await sampling.Sampling!.ConfigureAwait(false);
                stopping.Dispose();
                await FlushAsync(context, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _holders.Release(context, this)?.Sample(context);
        }
    }

    private async Task<bool> WriteBeforeTheEndAsync(CancellationToken cancellationToken)
    {
        string[] open;
        lock (_gate)
        {
            open = [.. _open];
        }

        foreach (var context in open)
        {
            await FlushAsync(context, cancellationToken).ConfigureAwait(false);
        }

        // The application may close even when some writes failed.
        return true;
    }

    private async Task FlushAsync(string context, CancellationToken cancellationToken)
    {
        try
        {
            await _store.FlushAsync(context, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            NotWritten(_log, context, failure);
        }
    }

    private List<(string Context, (CancellationTokenSource? Stopping, Task? Sampling) Sampling)> Taken()
    {
        IDisposable? guard;
        List<(string Context, (CancellationTokenSource? Stopping, Task? Sampling) Sampling)> taken;
        lock (_gate)
        {
            taken = [.. _open.Select(context => (context, _sampling.TryGetValue(context, out var each)
                ? ((CancellationTokenSource?)each.Stopping, (Task?)each.Sampling)
                : (null, null)))];
            _open.Clear();
            _sampling.Clear();
            guard = _guard;
            _guard = null;
        }

        guard?.Dispose();
        return taken;
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "The usage of the cluster of '{Context}' could not be sampled; its history samples no more until it is opened again.")]
    private static partial void Failed(ILogger log, string context, Exception failure);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The usage history of '{Context}' could not be written; what was not written is lost when the app ends.")]
    private static partial void NotWritten(ILogger log, string context, Exception failure);
}
