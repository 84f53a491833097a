using System.Collections.Concurrent;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Keeps one inspection read per namespace for a while, per process.
///
/// Reading the namespace again after every task kept the counts behind the detail rows. Keeping the last reading a short while removes
/// that gap without showing something out of date for long: `Freshness` is short, and every "again" bypasses the kept reading outright.
///
/// A second ask while the first is still reading waits for that reading rather than starting another - the namespace screen and the page both
/// ask when the task finishes.
/// </summary>
internal sealed class RecentInspections
{
    /// <summary>How long a reading is still good. Short on purpose - "analyse again" stays one click away.</summary>
    public static readonly TimeSpan Freshness = TimeSpan.FromSeconds(30);

    private readonly IClusterInspector _inspector;
    private readonly TimeProvider _time;
    /// <summary>
    /// Only readings that finished are kept; a failed or cancelled read leaves the earlier kept
    /// entry as it was.
    /// </summary>
    private readonly Dictionary<(string Context, string? Namespace), Inspected> _kept = new();
    /// <summary>
    /// At most one registered read per key. An "again" replaces the entry, and the older read still
    /// completes for whoever awaits it.
    /// </summary>
    private readonly Dictionary<(string Context, string? Namespace), Task<Inspected>> _reading = new();
    /// <summary>
    /// One gate guards both dictionaries, so checking the kept reading and registering a new read
    /// happen as one step.
    /// </summary>
    private readonly Lock _gate = new();

    public RecentInspections(IClusterInspector inspector, TimeProvider time)
    {
        _inspector = inspector;
        _time = time;
    }

    /// <summary>The kept reading - fresh enough to keep, or read now.</summary>
    /// <param name="context">The context's name</param>
    /// <param name="namespace">The namespace</param>
    /// <param name="cancellationToken">Whether to stop reading what no screen asks for</param>
    /// <param name="again">Read it afresh this once</param>
    /// <returns>What is in the namespace now</returns>
    public async Task<Inspected> InspectAsync(string context, string? @namespace, CancellationToken cancellationToken, bool again = false)
    {
        ArgumentNullException.ThrowIfNull(context);

        var key = (context, @namespace);
        while (true)
        {
            TaskCompletionSource<Inspected>? told = null;
            Task<Inspected> reading;
            using (_gate.EnterScope())
            {
                // The age is measured against the injected clock. With a 30 s freshness, a reading
                // taken at 10:00:00 is still returned at 10:00:29 and read again at 10:00:30.
                if (!again && _kept.TryGetValue(key, out var kept) && _time.GetUtcNow() - kept.At < Freshness)
                {
                    return kept;
                }

                if (!again && _reading.TryGetValue(key, out var ongoing))
                {
                    reading = ongoing;
                }
                else
                {
                    // Continuations run asynchronously, so the asks awaiting this read do not
                    // resume inline on the reader's thread when TrySetResult runs.
                    told = new TaskCompletionSource<Inspected>(TaskCreationOptions.RunContinuationsAsynchronously);
                    reading = told.Task;
                    // A forced read overwrites any ongoing registration, so later asks wait for
                    // the newer read rather than the older one.
                    _reading[key] = reading;
                }
            }

            if (told is not null)
            {
                // This ask owns the read. It passes its own token, so cancelling it cancels the
                // read for every ask waiting on it.
                return await ReadAsync(key, told, cancellationToken).ConfigureAwait(false);
            }

            // Whose read this is does not matter - every ask wants the namespace as it is - so an ask whose awaited read was cancelled reads again rather than failing.
            try
            {
                // Wait rather than throw - an ask that arrived while another was still reading waits for that reading instead of starting a second.
                return await reading.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // The reading this ask was waiting on was cancelled without this one - the ask must not fail a read it never made.
                continue;
            }
        }
    }

    /// <summary>The kept reading, when there is one - no reading made, no task started.</summary>
    /// <param name="context">The context's name</param>
    /// <param name="namespace">The namespace</param>
    /// <returns>The kept reading while it is still fresh, otherwise nothing</returns>
    public Inspected? FreshOf(string context, string? @namespace)
    {
        using (_gate.EnterScope())
        {
            return _kept.TryGetValue((context, @namespace), out var kept) && _time.GetUtcNow() - kept.At < Freshness ? kept : null;
        }
    }

    /// <summary>Reads the namespace once and tells the asks that were waiting for the reading what it found.</summary>
    /// <param name="key">The context and namespace</param>
    /// <param name="told">The reading's completion - the tasks waiting on it</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>What the namespace holds now</returns>
    private async Task<Inspected> ReadAsync((string Context, string? Namespace) key, TaskCompletionSource<Inspected> told, CancellationToken cancellationToken)
    {
        try
        {
            // The time is taken after the inspection returns, so freshness counts from when the
            // answer arrived rather than from when it was asked for.
            var inspection = new Inspected(await _inspector.InspectAsync(key.Context, key.Namespace, cancellationToken).ConfigureAwait(false), _time.GetUtcNow());
            using (_gate.EnterScope())
            {
                // Storing the reading and dropping the registration under one gate means no ask
                // can find neither and start a second read.
                _kept[key] = inspection;
                Forgotten(key, told);
            }

            // Completed outside the gate, so waiters never resume while the lock is held.
            told.TrySetResult(inspection);
            return inspection;
        }
        catch (OperationCanceledException)
        {
            // The registration is dropped before the waiters are told. A waiter that retries then
            // starts a fresh read instead of finding this cancelled task again and looping.
            Forget(key, told);
            // The owner's token is used, so a waiter whose own token is not cancelled takes the
            // retry path.
            told.TrySetCanceled(cancellationToken);
            throw;
        }
        catch (Exception problem)
        {
            Forget(key, told);
            told.TrySetException(problem);
            throw;
        }
    }

    /// <summary>Removes the reading's registration when the reading failed or was cancelled - the next ask may read again rather than wait for a read that will not finish.</summary>
    /// <param name="key">The context and namespace</param>
    /// <param name="told">The reading's completion</param>
    private void Forget((string Context, string? Namespace) key, TaskCompletionSource<Inspected> told)
    {
        using (_gate.EnterScope())
        {
            Forgotten(key, told);
        }
    }

    /// <summary>Removes the reading's registration - under the gate, and only this one's, so an "again" that replaced it leaves the newer reading where it is.</summary>
    /// <param name="key">The context and namespace</param>
    /// <param name="told">The reading's completion</param>
    private void Forgotten((string Context, string? Namespace) key, TaskCompletionSource<Inspected> told)
    {
        if (_reading.TryGetValue(key, out var ongoing) && ongoing == told.Task)
        {
            _ = _reading.Remove(key);
        }
    }
}
