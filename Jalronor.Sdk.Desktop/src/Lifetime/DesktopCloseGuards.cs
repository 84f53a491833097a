using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The close guards of the app, whatever runs it: each is asked in the order it was added, the
/// first that refuses keeps the app open, and when all allow it <c>end</c> is called.
/// </summary>
public sealed class DesktopCloseGuards
{
    readonly Action _end;
    readonly ILogger _logger;
    readonly List<Func<CancellationToken, Task<bool>>> _guards = [];
    readonly Lock _lock = new();

    public DesktopCloseGuards(Action end, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(end);
        ArgumentNullException.ThrowIfNull(logger);
        _end = end;
        _logger = logger;
    }

    public bool HasGuards
    {
        get
        {
            lock (_lock)
                return _guards.Count > 0;
        }
    }

    /// <summary>Asks to close without waiting; a failure is logged and keeps the app open.</summary>
    public void Quit() => _ = QuitAsync();

    async Task QuitAsync()
    {
        try
        {
            await RequestCloseAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception failure)
        {
            _logger.LogError(failure, "A close guard failed, so the app stays open.");
        }
    }

    /// <summary>Ends the app and answers true when every guard allows it; false when one refuses.</summary>
    public async Task<bool> RequestCloseAsync(CancellationToken cancellationToken)
    {
        if (!await AllowsCloseAsync(cancellationToken).ConfigureAwait(false))
            return false;
        _end();
        return true;
    }

    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);
        lock (_lock)
            _guards.Add(canClose);
        return new Removal(this, canClose);
    }

    /// <summary>Asks every guard in turn, stopping at the first that refuses; does not end the app.</summary>
    public async Task<bool> AllowsCloseAsync(CancellationToken cancellationToken)
    {
        Func<CancellationToken, Task<bool>>[] guards;
        lock (_lock)
            guards = [.. _guards];
        foreach (var guard in guards)
        {
            if (!await guard(cancellationToken).ConfigureAwait(false))
            {
                _logger.LogInformation("A close guard kept the app open.");
                return false;
            }
        }
        return true;
    }

    void Remove(Func<CancellationToken, Task<bool>> guard)
    {
        lock (_lock)
            _guards.Remove(guard);
    }

    sealed class Removal(DesktopCloseGuards guards, Func<CancellationToken, Task<bool>> guard) : IDisposable
    {
        int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                guards.Remove(guard);
        }
    }
}
