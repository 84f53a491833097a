using ZenvoMex.Contracts.Logs;
using ZenvoMex.Ui.Components.Logs;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// One pod's own log, open in a tab of its own beside the cluster tree. The lines are the pod's
/// whole log held as it arrived, so moving between the lines and the stream is the page's own
/// work and never a second read.
///
/// A tab opened to its workload is the same kind of tab with two more things true of it: it
/// gathers the lines of every one of that workload's pods and tells each apart, and it reads
/// a container that pods share once rather than once per pod.
/// </summary>
internal sealed class LogTab
{
    private string? _container;

    /// <summary>The namespace of the pod or workload the log belongs to.</summary>
    public required string Namespace { get; init; }

    /// <summary>The pod the tab is named for. The workload's own name for a tab opened to it.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// The kind of the workload whose pods the log gathers, or null for the one pod the tab is
    /// named for.
    /// </summary>
    public string? Workload { get; init; }

    /// <summary>Whether the tab gathers a workload's pods rather than one pod.</summary>
    public bool IsWorkload => Workload is not null;

    /// <summary>
    /// The kind as a person wrote it. Empty for one pod's own log, whose title is only the pod's
    /// name.
    /// </summary>
    public string WorkloadKind { get; init; } = string.Empty;

    public string Title => IsWorkload ? $"{WorkloadKind}/{Name}" : Name;
    /// <summary>
    /// A workload key has the kind and a colon in front, so a pod tab and a workload tab of the
    /// same name never share a key.
    /// </summary>
    public string Key => Workload is { } kind ? KeyOf(kind, Namespace, Name) : KeyOf(Namespace, Name);

    /// <summary>
    /// The containers a pick between them can offer: the pod's own for a pod's log, and the names
    /// every one of the workload's pods runs for a workload's, whose pods are the same shape.
    /// </summary>
    public IReadOnlyList<string> ContainerNames => IsWorkload
        ? Shared
        : [.. Containers.Select(container => container.Name)];

    /// <summary>
    /// The container whose log this reads, chosen among <see cref="ContainerNames"/>.
    /// </summary>
    public string? Container
    {
        get => _container;
        set => _container = value;
    }

    /// <summary>
    /// Whether to read the container's earlier incarnation's lines rather than its current ones,
    /// as kubectl --previous does.
    /// </summary>
    public bool ReadingPrevious { get; set; }

    /// <summary>
    /// The earlier incarnation of the container the log is reading, when the pod records one.
    /// </summary>
    public PreviousContainerView? Previous => Containers.FirstOrDefault(each => each.Name == Container)?.Previous;

    /// <summary>Whether a line shows the time the cluster stamped it rather than only what it said.</summary>
    public bool Timestamps { get; set; }

    /// <summary>
    /// Whether to follow the newest line rather than stay where the read left it. On by
    /// default, so opening a log lands on the newest line the way tailing does.
    /// </summary>
    public bool Following { get; set; } = true;

    /// <summary>
    /// Whether a line wraps inside the tab rather than running past its right edge behind the
    /// horizontal scroll, so a long message is read without scrolling for it.
    /// </summary>
    public bool SoftWrap { get; set; }

    public required LogLines Lines { get; init; }

    /// <summary>Whether the log is being written into a file since it was asked to.</summary>
    public bool Downloading { get; set; }

    /// <summary>
    /// Why the last read gave no lines, when it did not, so the tab says it and does not keep
    /// saying the read is in progress.
    /// </summary>
    public PodLogRefusal? Refusal { get; set; }

    /// <summary>
    /// Whether the last read of a workload's pods ended at the pod limit, so the tab does not
    /// say of every read that the workload has more pods than it showed.
    /// </summary>
    public WorkloadPodsCapped? Capped { get; set; }

    /// <summary>
    /// Holds who each line came from; read-only, so the same instance lives as long as the tab.
    /// </summary>
    public PodSources Sources { get; } = new();
    /// <summary>
    /// The container names of every pod a workload's log is gathered from, the same list
    /// the pod offers one by one, empty until it is known.
    /// </summary>
    public IReadOnlyList<string> Shared { get; set; } = [];

    /// <summary>
    /// The pod's containers, in the order the cluster lists them in the pod. A tab opened from
    /// the sidebar's log item has none until its read answers: the cluster says only how many
    /// containers there are, not their names. A tab opened from the list of pods has them already.
    /// </summary>
    public IReadOnlyList<PodContainerView> Containers { get; set; } = [];

    /// <summary>
    /// Namespace then pod joined by a slash, as "default/web-1".
    /// </summary>
    public static string KeyOf(string @namespace, string pod) => $"{@namespace}/{pod}";
    /// <summary>
    /// Workload key, as "Deployment:default/web" for kind "Deployment".
    /// </summary>
    public static string KeyOf(string kind, string @namespace, string name) => $"{kind}:{KeyOf(@namespace, name)}";

    /// <summary>
    /// The cancellation the read runs under: cancelled when the container is asked again before this
    /// one has been read, or when the tab is closed.
    /// </summary>
    public CancellationTokenSource? Flow { get; set; }
}
