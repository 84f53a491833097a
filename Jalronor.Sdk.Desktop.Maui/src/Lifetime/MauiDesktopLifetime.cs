using System;
using System.Threading;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The MAUI desktop session. Closing is decided without blocking, because a
/// guard may need the UI thread that is being waited on. Whether to terminate
/// is answered by the platform's delegate, which defers its reply the same way.
/// </summary>
public sealed class MauiDesktopLifetime : IDesktopLifetime
{

    private readonly DesktopCloseGuards _guards;
    /// <summary>
    /// Both are 0/1 flags so Interlocked and Volatile can guard them across threads.
    /// </summary>
    private int _ending;
    private int _terminationPending;

    public MauiDesktopLifetime(ILogger<MauiDesktopLifetime> logger)
    {
        _guards = new DesktopCloseGuards(End, logger);
    }

    internal bool HasGuards => _guards.HasGuards;
    internal bool Ending => Volatile.Read(ref _ending) == 1;

    /// <inheritdoc />
    public void Quit()
        => _guards.Quit();

    /// <inheritdoc />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken)
        => _guards.RequestCloseAsync(cancellationToken);

    /// <inheritdoc />
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose)
        => _guards.AddCloseGuard(canClose);

    /// <summary>
    /// Answers termination. Later when the guards decide later; the platform
    /// then resumes via <see cref="DecideTerminationAsync"/>.
    /// </summary>
    internal TerminationReply ShouldTerminate()
    {
        // Once ending, any further termination request passes immediately.
        if (Ending)
            return TerminationReply.Now;

        // Nothing guards, so termination passes at once.
        if (!HasGuards)
        {
            Volatile.Write(ref _ending, 1);
            return TerminationReply.Now;
        }

        // Only one deferred decision may be in flight; a second request meanwhile is cancelled
        // outright.
        if (Interlocked.CompareExchange(ref _terminationPending, 1, 0) != 0)
            return TerminationReply.Cancel;

        DesktopLifetimeHooks.DecideTerminationLater(this);
        return TerminationReply.Later;
    }

    internal async Task DecideTerminationAsync()
    {
        // Starts false so a guard that throws still produces a "cancel" reply in the finally,
        // never leaving the platform waiting.
        var allowed = false;

        try
        {
            allowed = await _guards.AllowsCloseAsync(CancellationToken.None);
        }
        finally
        {
            AnswerTermination(allowed);
        }
    }

    // False when nothing was pending, so exactly one reply goes out.
    private bool AnswerTermination(bool allowed)
    {
        // End and DecideTerminationAsync may both reach here; the exchange lets only the first one
        // reply.
        if (Interlocked.Exchange(ref _terminationPending, 0) == 0)
            return false;

        // Set before replying so a termination that follows passes at once.
        if (allowed)
            Volatile.Write(ref _ending, 1);

        // The reply is posted to the main thread.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(
            () => CatalystTermination.Reply(allowed)
        );

        return true;
    }

    // Guards passed. A pending termination replies "allowed"; otherwise quit
    // from the UI thread, safe because the guards no longer veto it.
    private void End()
    {
        // Set first so the quit below finds the session ending and terminates without asking the
        // guards again.
        Volatile.Write(ref _ending, 1);

        if (!AnswerTermination(true))
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(
                () => Microsoft.Maui.Controls.Application.Current?.Quit()
            );
    }

}
