using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Dispatching;
using ZenvoMex.Contracts.Forwarding;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Forwarding;

/// The forwards a window keeps running, each until it is stopped or ends on its own terms.
public sealed partial class ActivePortForwards : IAsyncDisposable
{
    /// How long a change lets pass before whoever follows the window is told once; the connection
    ///   count would otherwise bring a change whole for every connection a browser opened.
    public static readonly TimeSpan NoticeInterval = TimeSpan.FromMilliseconds(100);

    private readonly IDispatcher _dispatcher;

    private readonly TimeProvider _time;

    private readonly ILogger<ActivePortForwards> _log;

    private readonly Lock _gate = new();

    /// Every forward the window holds right now; every read and write takes the gate first.
    private readonly List<Running> _running = [];

    /// The pending notice of a changed connection count, so many connections one timer apart bring
    ///   one notice apart.
    private ITimer? _notice;

    /// Whether this owner has been disposed; once set, no notice is taken again.
    private bool _gone;

    /// Creates the owner over the dispatcher that runs the forwards.
    public ActivePortForwards(IDispatcher dispatcher, TimeProvider time, ILogger<ActivePortForwards> log)
    {
        _dispatcher = dispatcher;
        _time = time;
        _log = log;
    }

    /// Raised whenever the set of forwards or their connection counts change; a window's panel
    ///   follows it with the owner's own snapshot.
    public event Action? Changed;

    /// Raised once when a forward ends on its own terms with a reason, with that forward as it last
    ///   stood and the reason; a stop raises nothing.
    public event Action<ActivePortForward, PortForwardRefusal>? Lost;

    /// Every forward the window holds right now, for the panel's list.
    public IReadOnlyList<ActivePortForward> All
    {
        get
        {
            lock (_gate)
            {
                return [.. _running.Select(static running => running.Forward)];
            }
        }
    }

    /// Opens the forward and keeps it open until the owner stops it, disposes it, or the port goes
    ///   dark apart from anyone's say-so; a start refused before the port is held comes back with
    ///   its refusal, and a start that listens is kept and its forward comes back with the port
    ///   it holds, an ephemeral local port turning up only then.
    public async Task<PortForwardStart> StartAsync(ForwardPort command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // This source alone stops the forward. The caller's token is tied to it only while the
        // start waits for its first item.
        CancellationTokenSource stop = new();
        IAsyncEnumerator<PortForwardEvent> flow = _dispatcher
            .Stream(command, stop.Token).GetAsyncEnumerator(stop.Token);
        bool listening;
        try
        {
            // The registration ends with this block, so cancelling the caller's token after the
            // forward listens no longer stops it.
            await using CancellationTokenRegistration register = cancellationToken.Register(stop.Cancel);
            listening = await flow.MoveNextAsync();
        }
        catch (Exception)
        {
            // the flow and its stop are let go before the failure goes on
            await LetGoAsync(flow, stop);
            throw;
        }

        // An empty flow, or a first item that is not Listening, is a refusal. A Failed item gives
        // its own reason, and anything else gives the generic one.
        if (!listening || flow.Current is not Listening listened)
        {
            PortForwardRefusal refusal = (listening ? flow.Current as Failed : null)?.Refusal
                ?? new PortForwardRefusal
                {
                    Kind = PortForwardRefusalKind.Execution,
                    Message = "The forward ended before it listened.",
                };
            await LetGoAsync(flow, stop);
            return new PortForwardStart { Refusal = refusal };
        }

        Running running = new()
        {
            Stop = stop,
            Forward = new ActivePortForward
            {
                Id = Guid.NewGuid(),
                Context = command.Context,
                Kind = command.Kind,
                Namespace = command.Namespace,
                Name = command.Name,
                RemotePort = command.RemotePort,
                LocalPort = listened.LocalPort,
            },
        };
        // Continuations run asynchronously so that SetResult does not run the pump inline on this
        // thread before the change is raised and the start returns.
        TaskCompletionSource kept = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // The pump is always started, whatever the caller's token, so Pumped always ends once the
        // flow ends and a halt never waits forever.
        running.Pumped = Task.Run(async () =>
        {
            // the pump waits until the forward is in the list, so an end that comes at once
            //   still finds it there
            await kept.Task;
            await PumpAsync(running, flow);
        }, CancellationToken.None);
        lock (_gate)
        {
            _running.Add(running);
        }

        // This is released only after the add, so the pump's removal always finds the forward in
        // the list.
        kept.SetResult();
        Changed?.Invoke();
        return new PortForwardStart { Forward = running.Forward };
    }

    /// Stops one forward by what the window knows it by and waits for its loop to let go; a forward
    ///   already gone is nothing to stop.
    public async Task StopAsync(Guid id)
    {
        Running? found;
        lock (_gate)
        {
            // An unknown or already removed id finds nothing and stops nothing.
            found = _running.Find(running => running.Forward.Id == id);
        }

        if (found is not null)
        {
            await HaltAsync(found);
        }
    }

    /// Stops every forward at once.
    public async Task StopAllAsync()
    {
        Running[] running;
        lock (_gate)
        {
            // The list is copied under the gate because each pump removes itself from it while the
            // halts run.
            running = [.. _running];
        }

        // Every forward is halted at the same time, and this returns once every pump has let go.
        await Task.WhenAll(Array.ConvertAll(running, HaltAsync));
    }

    /// Stops every forward, lets every loop go, and takes any pending notice back.
    public async ValueTask DisposeAsync()
    {
        // Stopping first ends every pump, so no Count can schedule a notice after the gate is
        // closed below.
        await StopAllAsync();
        ITimer? notice;
        lock (_gate)
        {
            // This is set under the gate, so a notice already firing sees it and tells nothing.
            _gone = true;
            notice = _notice;
            _notice = null;
        }

        if (notice is not null)
        {
            await notice.DisposeAsync();
        }
    }

    private static async Task LetGoAsync(IAsyncEnumerator<PortForwardEvent> flow, CancellationTokenSource stop)
    {
        // Cancelling first ends the producer's pending work, so disposing the enumerator does not
        // wait on a forward still running.
        await stop.CancelAsync();
        try
        {
            await flow.DisposeAsync();
        }
        catch (OperationCanceledException)
        {
            // the stop is what ends the listening; the teardown itself is still let go
        }

        stop.Dispose();
    }

    /// Cancels a forward and waits for its pump to let go.
    private static async Task HaltAsync(Running running)
    {
        // The pump sees this cancellation, tears the flow down, and removes the forward itself.
        await running.Stop.CancelAsync();
        await running.Pumped;
    }

    /// Carries the flow of what one forward reports: counts its connections and keeps the reason of
    ///   a failure; once the flow ends, the forward is let go, the change is raised, and a failure is
    ///   reported with the forward as it stood.
    private async Task PumpAsync(Running running, IAsyncEnumerator<PortForwardEvent> flow)
    {
        PortForwardRefusal? failure = null;
        try
        {
            while (await flow.MoveNextAsync())
            {
                switch (flow.Current)
                {
                    case ConnectionOpened:
                        Count(running, 1);
                        continue;
                    case ConnectionClosed:
                        Count(running, -1);
                        continue;
                    // The break leaves only the switch, and the loop reads on to the end. A later
                    // Failed replaces the kept reason, and any other item is passed over.
                    case Failed failed:
                        // the reason is kept and reported once the flow ends
                        failure = failed.Refusal;
                        break;
                }
            }
        }
        catch (OperationCanceledException) when (running.Stop.IsCancellationRequested)
        {
            // a stop is the forward letting go, and there is nothing to report
        }
        catch (Exception failed)
        {
            // whatever else ends the flow ends the forward too; nothing is raised where a faulted
            //   task would be left unseen
            failure = new PortForwardRefusal { Kind = PortForwardRefusalKind.Execution, Message = failed.Message };
        }

        // The flow is torn down before the forward leaves the list, so a halt waiting on Pumped
        // returns only after both.
        await LetGoAsync(flow, running.Stop);
        ActivePortForward forward;
        lock (_gate)
        {
            _running.Remove(running);
            forward = running.Forward;
        }

        // The change is raised for a stop as well as for a failure.
        TellChanged("a forward let go");
        if (failure is not null)
        {
            // a listener that fails is logged and is still passed over
            try
            {
                Lost?.Invoke(forward, failure);
            }
            catch (Exception failed)
            {
                NotTold(_log, $"the loss of the forward to {forward.Namespace}/{forward.Name}:{forward.RemotePort}", failed);
            }
        }
    }

    /// Counts one connection a window takes or brings to an end, clamped at nothing, and brings the
    ///   raise of a notice one notice interval out, so a burst of connections comes as one notice.
    private void Count(Running running, int change)
    {
        lock (_gate)
        {
            // Forward is replaced whole under the gate, so All never reads a half-updated record.
            // The count never goes below 0: a close at 0 connections stays at 0.
            running.Forward = running.Forward with
            {
                Connections = Math.Max(0, running.Forward.Connections + change),
            };

            // A pending timer already covers this change. For example, 30 opens within 100 ms
            // bring one notice.
            if (_gone || _notice is not null)
            {
                return;
            }

            // This is a one-shot timer, because the infinite period means it fires once. The owner
            // is passed as state so the callback stays static.
            _notice = _time.CreateTimer(
                static state => ((ActivePortForwards)state!).TellTheConnections(),
                state: this,
                dueTime: NoticeInterval,
                period: Timeout.InfiniteTimeSpan);
        }
    }

    /// Tells once of the changed connection counts when the notice comes out, unless the owner has
    ///   been disposed.
    private void TellTheConnections()
    {
        lock (_gate)
        {
            // The slot is cleared so the next count schedules a fresh notice.
            _notice?.Dispose();
            _notice = null;
            if (_gone)
            {
                return;
            }
        }

        // Changed is raised outside the gate, so listener code never runs while the gate is held.
        TellChanged("the connections counted");
    }

    /// Tells whoever follows the window once, and logs a listener that fails instead of letting the
    ///   thread that did the work pay for it.
    private void TellChanged(string what)
    {
        try
        {
            Changed?.Invoke();
        }
        catch (Exception failure)
        {
            NotTold(_log, what, failure);
        }
    }

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Whoever follows the forwards of the window failed as it was told {What}; the next change is told all the same.")]
    private static partial void NotTold(ILogger log, string what, Exception failure);

    private sealed class Running
    {
        public required CancellationTokenSource Stop { get; init; }

        public required ActivePortForward Forward { get; set; }

        public Task Pumped { get; set; } = Task.CompletedTask;
    }
}
