using System.Collections.Concurrent;

namespace ZenvoMex.Application.Terminals;

/// <summary>
/// The running pod terminals, named by the unique terminal they were kept under.
/// </summary>
internal sealed class PodTerminals() : IAsyncDisposable
{
    private readonly ConcurrentDictionary<Guid, IPodTerminalSession> _running = new();

    /// <summary>Make a running shell known, to be reached afterwards.</summary>
    public Guid Keep(IPodTerminalSession session)
    {
        System.ArgumentNullException.ThrowIfNull(session);

        // A new Guid on every call, so one session kept twice is reachable under two terminals.
        var terminal = Guid.NewGuid();
        this._running[terminal] = session;
        return terminal;
    }

    /// <summary>The running shell of the terminal, or <see langword="null"/> when it is not; never throws.</summary>
    public IPodTerminalSession? Running(Guid terminal) =>
        this._running.GetValueOrDefault(terminal);

    /// <summary>Close the shell of a terminal and forget it; a terminal nothing is running for does nothing.</summary>
    public async ValueTask EndAsync(Guid terminal)
    {
        // Only the caller that removes the entry disposes it, so concurrent ends of one terminal
        // dispose the session once.
        if (this._running.TryRemove(terminal, out var session))
            await session.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>Close every shell still open - the application is closing.</summary>
    public async ValueTask DisposeAsync()
    {
        // Keys is a snapshot, so removing entries while looping is allowed; shells close one after
        // another.
        foreach (var terminal in this._running.Keys)
            await EndAsync(terminal).ConfigureAwait(false);
    }
}
