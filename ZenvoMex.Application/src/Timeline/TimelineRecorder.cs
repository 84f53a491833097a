using ZenvoMex.Application.Analysis;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Timeline;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// Records the timeline of one opening of a cluster: it observes the cluster while the window is open, writes the
/// timeline at most every <see cref="WriteInterval"/>, and writes what is unwritten when it stops.
/// </summary>
internal sealed partial class TimelineRecorder(string context, IClusterObservations observations, RecentInspections recent, ITimelineStore store, TimeProvider time, ILogger log)
{
    /// <summary>Gets how long observations may stay unwritten.</summary>
    public static readonly TimeSpan WriteInterval = TimeSpan.FromSeconds(5);

    private readonly CancellationTokenSource _stopping = new();

    // The source of the observation the recording is waiting for; cancelling it unblocks that wait while the
    // recording finishes what came before it, so the timeline is written as it is at close.
    private readonly CancellationTokenSource _observing = new();

    // The recording, awaited when it stops.
    private Task _recording = Task.CompletedTask;

    /// <summary>Starts recording, reading the timeline of the opening and seeing the change of the cluster.</summary>
    /// <param name="namespace">Gets the name of the namespace of the cluster's window.</param>
    public void Start(string? @namespace)
    {
        // The enumerator and its first step are begun here, on the caller's thread, so observation
        // is under way before the store is read; the first step runs while the timeline loads.
        var observing = observations.ObserveAsync(context, _observing.Token).GetAsyncEnumerator(_observing.Token);
        var first = observing.MoveNextAsync().AsTask();
        // The recording runs on the thread pool, so Start returns without waiting for the read or
        // the inspection of the past.
        _recording = Task.Run(() => RecordAsync(@namespace, observing, first, _stopping.Token));
    }

    /// <summary>Stops recording without waiting for it.</summary>
    public void Halt()
    {
        // Cancelling both sources ends the recording: _stopping stops the reads and writes,
        // _observing ends the pending wait for an observation.
        _stopping.Cancel();
        _observing.Cancel();
    }

    /// <summary>Stops recording and flushes the timeline to its file, so what was unwritten is written then.</summary>
    /// <param name="cancellationToken">Gets the token the waiting is stopped by.</param>
    /// <returns>A task that completes when the recording is written.</returns>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        Halt();
        // The recording is awaited first, so the flush that follows writes what the last loop turn
        // recorded and no write runs alongside it.
        await _recording.ConfigureAwait(false);
        await FlushAsync(store, context, log, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the timeline of the cluster of <paramref name="context"/> to its file. A write that fails is logged.
    /// </summary>
    /// <param name="store">Gets the store of the timelines.</param>
    /// <param name="context">Gets the context of the cluster of the timeline.</param>
    /// <param name="log">Gets where a write that fails is written down.</param>
    /// <param name="cancellationToken">Gets the token the write is cancelled by.</param>
    /// <returns>A task that completes when the timeline is written or its write is given up.</returns>
    public static async Task FlushAsync(ITimelineStore store, string context, ILogger log, CancellationToken cancellationToken)
    {
        try
        {
            await store.FlushAsync(context, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            NotWritten(log, context, failure);
        }
    }

    /// <summary>Reads the timeline, inspects the past, loops the observations, and writes what can be missed.</summary>
    private async Task RecordAsync(string? @namespace, IAsyncEnumerator<TimelineObservation> observing, Task<bool> first, CancellationToken cancellationToken)
    {
        var next = first;
        try
        {
            try
            {
                var timeline = await store.ReadAsync(context, cancellationToken).ConfigureAwait(false);
                var started = time.GetUtcNow();
                // Marking the start of the opening before the past is recorded lets the timeline
                // tell what was seen at opening from what came before it.
                timeline.Observe(started);
                await RecordThePastAsync(timeline, @namespace, cancellationToken).ConfigureAwait(false);
                // The timeline is written once after the past is recorded, so that history is
                // saved even when no observation arrives.
                await store.WriteAsync(context, timeline, cancellationToken).ConfigureAwait(false);

                var states = new Dictionary<string, ObservedState>(StringComparer.Ordinal);
                var writtenAt = time.GetUtcNow();
                var unwritten = false;
                while (true)
                {
                    // While observations are unwritten, the waiting for the next one is cut short at the end of the
                    // write interval, and the unwritten observations are written.
                    if (unwritten && !next.IsCompleted)
                    {
                        // For example, with a write at 10:00:02 and the clock at 10:00:05, until
                        // is 2 seconds; once the interval has passed it is zero or less and the
                        // write is due at once.
                        var until = writtenAt + WriteInterval - time.GetUtcNow();
                        using var waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                        // Task.Delay takes the TimeProvider, so a fake time in tests drives the
                        // interval.
                        var pause = until > TimeSpan.Zero ? Task.Delay(until, time, waiting.Token) : Task.CompletedTask;
                        if (await Task.WhenAny(next, pause).ConfigureAwait(false) == pause)
                        {
                            // Cancelling the linked source ends the pending Task.Delay, so no
                            // timer outlives this turn.
                            await waiting.CancelAsync().ConfigureAwait(false);
                            // A pause that won only because the recording was stopped must not
                            // lead to a write; throwing here ends the recording through the
                            // cancellation catch.
                            cancellationToken.ThrowIfCancellationRequested();
                            await store.WriteAsync(context, timeline, cancellationToken).ConfigureAwait(false);
                            unwritten = false;
                            writtenAt = time.GetUtcNow();
                            // next is still pending, so the loop waits for the same observation
                            // again, now with nothing unwritten.
                            continue;
                        }

                        await waiting.CancelAsync().ConfigureAwait(false);
                    }

                    // A false result means the observation sequence ended, by its own end or by
                    // the cancelling of _observing.
                    if (!await next.ConfigureAwait(false))
                    {
                        break;
                    }

                    // Each observation is timed when it is recorded, not when it arrived.
                    Record(timeline, states, observing.Current, started, time.GetUtcNow());
                    unwritten = true;
                    // With a steady flow of observations, the pause above is never reached, so the
                    // interval is also checked after each one.
                    if (time.GetUtcNow() - writtenAt >= WriteInterval)
                    {
                        await store.WriteAsync(context, timeline, cancellationToken).ConfigureAwait(false);
                        unwritten = false;
                        writtenAt = time.GetUtcNow();
                    }

                    next = observing.MoveNextAsync().AsTask();
                }

                // The final write happens only when the sequence ended normally; on a stop it is
                // left to StopAsync's flush.
                if (unwritten)
                {
                    await store.WriteAsync(context, timeline, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // A stop is not a failure, so nothing is logged.
                return;
            }
            catch (Exception failure)
            {
                Failed(log, context, failure);
            }
        }
        finally
        {
            // The finally block runs on every exit, including a failure before the loop began, so
            // the enumerator is always released.
            await LetGoAsync(observing, next).ConfigureAwait(false);
        }
    }

    /// <summary>Cancels the observation, waits for its pending step and disposes of it.</summary>
    private async Task LetGoAsync(IAsyncEnumerator<TimelineObservation> observing, Task<bool> next)
    {
        // The pending step is cancelled first; without that, waiting on it could block until the
        // cluster next changes.
        await _observing.CancelAsync().ConfigureAwait(false);
        try
        {
            await next.ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The observation's own failure is not the recording's.
        }

        // The enumerator is disposed of only after its pending MoveNextAsync has ended, since
        // disposing of it while a step is pending is not allowed.
        await observing.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>Inspects the cluster once and derives the changes of the recent past from it, so the timeline shows what happened before it was being watched.</summary>
    private async Task RecordThePastAsync(TimelineLog timeline, string? @namespace, CancellationToken cancellationToken)
    {
        try
        {
            // When the past cannot be inspected, the recording still goes on, starting only with
            // what is observed.
            var inspection = (await recent.InspectAsync(context, @namespace, cancellationToken, false).ConfigureAwait(false)).Inspection;
            TimelineDerivation.Record(timeline, inspection);
            // Pruning after the derived history is added keeps old entries from lengthening the
            // timeline.
            timeline.Prune(time.GetUtcNow());
        }
        catch (Exception failure) when (failure is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            NotInspected(log, context, failure);
        }
    }

    /// <summary>Gets <paramref name="instant"/> without its fractions of a second.</summary>
    private static DateTimeOffset WholeSecondOf(DateTimeOffset instant) => new(instant.Ticks - (instant.Ticks % TimeSpan.TicksPerSecond), instant.Offset);

    /// <summary>Records one observation into the timeline, from what the cluster showed before it.</summary>
    /// <param name="timeline">Gets the timeline being recorded into.</param>
    /// <param name="states">Gets the identified object states still present, by their keys, as of the observations.</param>
    /// <param name="observation">Gets the observation being recorded.</param>
    /// <param name="started">Gets the instant the recording of the window began.</param>
    /// <param name="at">Gets the instant the observation is recorded at.</param>
    private static void Record(TimelineLog timeline, Dictionary<string, ObservedState> states, TimelineObservation observation, DateTimeOffset started, DateTimeOffset at)
    {
        // Observations are matched to earlier ones by State.Key under ordinal comparison.
        var key = observation.State.Key;
        states.TryGetValue(key, out var before);
        if (observation.Gone)
        {
            // A disappearance of something never seen is recorded with the state it arrived with.
            TimelineChanges.RecordGone(timeline, before ?? observation.State, at);
            states.Remove(key);
            return;
        }

        var after = observation.State is ObservedEvent observedEvent ? Tied(observedEvent, states) : observation.State;

        // A pod created since the recording began is a change and not part of the baseline it arrives with.
        var baseline = observation.Baseline
            && !(after is ObservedPod pod && pod.CreatedAt >= WholeSecondOf(started));
        TimelineChanges.Record(timeline, before, after, at, baseline);
        // Events are recorded but never stored as states, so an event cannot later be taken for a
        // pod or workload.
        if (after is not ObservedEvent)
        {
            states[key] = after;
        }
    }

    /// <summary>
    /// Gets the event of <paramref name="event"/> with its workload: a pod event carries the pod it is about and not the
    /// workload the pod runs from.
    /// </summary>
    /// <param name="event">Gets the event observed, without its workload.</param>
    /// <param name="states">Gets the identified object states still present in the cluster, by their keys.</param>
    /// <returns>The event; with its workload when it is about a workload, or about a pod that is in the cluster.</returns>
    private static ObservedEvent Tied(ObservedEvent @event, Dictionary<string, ObservedState> states)
    {
        if (@event.Workload is not null)
        {
            return @event;
        }

        var regarding = @event.Regarding;
        var workload = regarding.Kind switch
        {
            "Pod" => states.GetValueOrDefault(regarding.ToString()) is ObservedPod pod ? pod.Workload : null,
            "Deployment" or "StatefulSet" or "DaemonSet" or "Job" or "CronJob"
                when regarding.Namespace is { } @namespace => new WorkloadReference { Kind = regarding.Kind, Namespace = @namespace, Name = regarding.Name },
            _ => null,
        };

        return @event with { Workload = workload };
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "The past of the cluster of '{Context}' could not be read; its timeline begins with what is observed.")]
    private static partial void NotInspected(ILogger log, string context, Exception failure);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The cluster of '{Context}' could not be observed; its timeline records no more until it is opened again.")]
    private static partial void Failed(ILogger log, string context, Exception failure);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The timeline of '{Context}' could not be written; what was not written is lost when the app ends.")]
    private static partial void NotWritten(ILogger log, string context, Exception failure);
}
