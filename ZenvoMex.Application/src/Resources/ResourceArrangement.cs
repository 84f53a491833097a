namespace ZenvoMex.Application.Resources;

/// <summary>
/// How the watched manifests are brought into the view.</summary>
public sealed class ResourceArrangement
{
    /// <summary>
    /// Initializes a new <see cref="ResourceArrangement"/>.</summary>
    /// <param name="time">The clock of the instants.</param>
    public ResourceArrangement(TimeProvider time)
    {
        _time = time;
        _gate = new Lock();
        // Waiters resume on the thread pool rather than inside TrySetResult on the thread that
        // made the change.
        _changed = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // Starts shown, unfiltered and unordered, with no usage. FilteredAt stays MinValue until a
        // different filter is first set.
        _arranged = new Arranged
        {
            Filter = string.Empty,
            FilteredAt = DateTimeOffset.MinValue,
            Order = [],
            Usage = null,
            Shown = true
        };
    }

    /// <summary>
    /// The name the listing is filtered by.</summary>
    public string Filter { get => Read().Filter; }

    /// <summary>
    /// The keys the listing is ordered by, in the order they apply.</summary>
    public IReadOnlyList<ResourceOrdering> Order { get => Read().Order; }

    /// <summary>
    /// The consumption already measured, <c>null</c> when not.</summary>
    public ZenvoMex.Contracts.Metrics.ResourceUsageView? Usage
        => Read().Usage;

    /// <summary>
    /// Whether the view is on the screen.</summary>
    public bool Shown { get => Read().Shown; }

    /// <summary>
    /// Sets the name the listing is filtered by.</summary>
    /// <param name="filter">The name to filter by, empty for none.</param>
    public void FilterBy(string filter)
    {
        ArgumentNullException.ThrowIfNull(filter);
        // The comparison is ordinal, so a filter that differs only in case counts as a change.
        // FilteredAt moves only when the text actually changes.
        Change(arranged => string.Equals(
                arranged.Filter, filter, StringComparison.Ordinal)
            ? arranged
            : arranged with { Filter = filter, FilteredAt = _time.GetUtcNow() });
    }

    /// <summary>
    /// Sets the keys the listing is ordered by.</summary>
    /// <param name="order">The ordering keys, in the order they apply.</param>
    public void OrderBy(IReadOnlyList<ResourceOrdering> order)
    {
        ArgumentNullException.ThrowIfNull(order);
        // Copies the keys so that later edits to the caller's list do not alter the state.
        Change(arranged => arranged.Order.SequenceEqual(order)
            ? arranged
            : arranged with { Order = [.. order] });
    }

    /// <summary>
    /// Sets the consumption already measured.</summary>
    /// <param name="usage">The consumption of the listed manifests.</param>
    public void Join(ZenvoMex.Contracts.Metrics.ResourceUsageView usage)
        => Change(arranged => ReferenceEquals(arranged.Usage, usage)
                && arranged.UsageAwaitedUntil is null
            ? arranged
            : arranged with
            {
                Usage = usage,
                UsageAwaitedUntil = null
            });

    /// <summary>
    /// Awaits the next asking for the consumption.</summary>
    public void AwaitUsage()
    {
        // The deadline is taken before the gate, so it counts from the call. A `with` always
        // yields a new record, so this always signals.
        var until = _time.GetUtcNow() + WatchResources.ChangeInterval;
        Change(arranged => arranged with
        {
            UsageAwaitedUntil = until
        });
    }

    /// <summary>
    /// Sets whether the view is on the screen.</summary>
    /// <param name="shown">The view on the screen, <c>false</c> not.</param>
    public void Show(bool shown)
        => Change(arranged => arranged.Shown == shown
            ? arranged
            : arranged with
            {
                Shown = shown,
                Returns = shown ? arranged.Returns + 1 : arranged.Returns
            });

    /// <summary>
    /// Each property calls this separately, so two properties read in turn may come from two
    /// states. Read the record once for a consistent view.
    /// </summary>
    internal Arranged Read()
    {
        using (_gate.EnterScope())
        {
            return _arranged;
        }
    }

    /// <summary>
    /// The task completes at the next change only. After it completes, call again and re-read the
    /// state.
    /// </summary>
    internal Task ChangedAsync()
    {
        using (_gate.EnterScope())
        {
            return _changed.Task;
        }
    }

    internal sealed record Arranged
    {
        public required string Filter { get; init; }

        public required DateTimeOffset FilteredAt { get; init; }

        public required IReadOnlyList<ResourceOrdering> Order { get; init; }

        public required ZenvoMex.Contracts.Metrics.ResourceUsageView? Usage { get; init; }

        public required bool Shown { get; init; }

        /// <summary>
        /// Counts switches back to shown, not the initial shown state, so it starts at zero.
        /// </summary>
        public long Returns { get; init; }

        public DateTimeOffset? UsageAwaitedUntil { get; init; }
    }

    private void Change(Func<Arranged, Arranged> change)
    {
        TaskCompletionSource changed;

        using (_gate.EnterScope())
        {
            // Runs under the gate. Returning the same instance means no change: nothing is stored
            // and no waiter wakes.
            var arranged = change(_arranged);

            if (ReferenceEquals(arranged, _arranged))
            {
                return;
            }

            _arranged = arranged;
            // Swapped under the gate so every holder of the old task wakes once, and later callers
            // wait on the new one.
            changed = _changed;
            _changed = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously);
        }

        changed.TrySetResult();
    }

    private TimeProvider _time;

    private readonly Lock _gate;
    private TaskCompletionSource _changed;
    private Arranged _arranged;
}
