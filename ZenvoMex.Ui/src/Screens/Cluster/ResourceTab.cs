using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Tables;

namespace ZenvoMex.Ui.Screens.Cluster;

/// One kind open in the tab bar.
internal sealed class ResourceTab : ClusterTab
{
    /// <summary>
    /// A tab is keyed by its kind's name, so one kind has at most one tab.
    /// </summary>
    public override string Key => Kind.Name;

    /// What is shown, already fetched and shaped onto its columns,
    /// in the order it is meant to stand.
    public TableRows<ResourceRowView>? Rows { get; set; }

    /// How many <see cref="Rows"/> the cluster has, as far as it
    /// said.
    public int Total { get; set; }

    /// The named columns, and where every one of them sits.
    public ResourceArrangement? Arrangement { get; set; }

    /// Whether the table is holding anything in the DOM, or just
    /// keeping the rows it had without them.
    public bool Shown { get; set; }

    /// <summary>
    /// Made on first use and then reused for the tab's lifetime.
    /// </summary>
    private Func<bool>? _isInView;

    /// Whether the tab is the one that is showing, kept so it is not
    /// a delegate allocated per open tab every time the page renders.
    public Func<bool> IsInView => _isInView ??= () => InView;

    /// Whether starting the watch waits until the reading has landed.
    public bool FollowDeferred { get; set; }

    /// Whether the rows run out short of what the cluster has.
    public bool Truncated { get; set; }

    /// Why the rows are all that there are, where they run out short
    /// of what the cluster says there is.
    public ResourceListRefusal? Refusal { get; set; }

    /// The namespace the rows were fetched in.
    public string? Namespace { get; set; }

    /// <summary>
    /// True while a fetch of the rows is under way; it alone makes the tab await its first reading.
    /// </summary>
    public bool Loading { get; set; }

    /// Whether anything has read what is in <see cref="Rows"/> into
    /// the DOM.
    public bool RowsOnPage { get; set; }

    /// Whether there is nothing yet to show but a reading still
    /// under way for it.
    public override bool AwaitsItsFirstReading => Loading || (Rows is { Count: > 0 } && !RowsOnPage);

    /// Whether some fetch of this tab is waiting on the API server
    /// to stop being slow.
    public bool Slow { get; set; }

    /// The API server going away under a watch that was running, as
    /// opposed to the start of one that never worked.
    public bool Reconnecting { get; set; }

    /// The API server this tab's watch is against, and the namespace
    /// the page asked about when it was subscribed.
    public string? WatchedContext { get; set; }
    /// <summary>
    /// Compared with the page's current context and namespace to tell whether the watch has to be
    /// started again.
    /// </summary>
    public string? WatchedNamespace { get; set; }

    /// <summary>
    /// Cancelling this ends the running watch; null when there is none.
    /// </summary>
    public CancellationTokenSource? Watch { get; set; }

    /// Nothing watched here yet can change until the watch has sent
    /// its first frame about itself.
    public TaskCompletionSource FirstRows { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Completed from the start, so awaiting it before any showing does not wait.
    /// </summary>
    public Task ShownLongEnough { get; set; } = Task.CompletedTask;

    /// <summary>
    /// Names of rows changed by the last frame, compared ordinally.
    /// </summary>
    public IReadOnlySet<string> Changed { get; set; } = new HashSet<string>(StringComparer.Ordinal);

    public string Filter { get; set; } = string.Empty;

    /// <summary>
    /// Starts on the table's first sort rather than on no sort.
    /// </summary>
    public TableSort Sort { get; set; } = ResourceTable.TheFirstSort;

    public ResourceSelection Selection { get; set; } = ResourceSelection.None;

    /// The fetched usage — kept on the tab rather than returned,
    /// because whether another one starts is decided by what the last
    /// one left here.
    public ResourceUsageView? Usage { get; set; }
    /// <summary>
    /// Whether the usage reading stopped answering after it had answered before.
    /// </summary>
    public bool UsageLost { get; set; }
    public CancellationTokenSource? UsageReading { get; set; }
    /// <summary>
    /// When the current usage fetch was started, null when none has been asked for.
    /// </summary>
    public DateTimeOffset? UsageAskedAt { get; set; }

    /// How many times the fetch for usage has been answered. It lives
    /// on the tab rather than on each chart's state, so it does not
    /// begin again whenever a chart is remade.
    public ObservedState<long> UsageReadings { get; } = new(0L, null);
}
