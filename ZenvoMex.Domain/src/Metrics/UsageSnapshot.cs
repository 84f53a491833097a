namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// The usage of the cluster as told at one moment: the nodes, the containers,
/// the container resources the pods hold and the runs of the pods.
/// </summary>
public sealed record UsageSnapshot
{
    /// <summary>The moment the adapter read the numbers.</summary>
    public required DateTimeOffset At { get; init; }

    public required IReadOnlyList<NodeUsage> Nodes { get; init; }

    /// <summary>
    /// This is set when the adapter was refused the node numbers; Nodes then most likely holds
    /// none, and that should not be read as a cluster with no nodes.
    /// </summary>
    public bool NodesForbidden { get; init; }

    public required IReadOnlyList<ContainerUsage> Containers { get; init; }

    /// <summary>The container resources, per namespace, pod and container.</summary>
    public required IReadOnlyDictionary<(string Namespace, string Pod, string Container), ContainerResources> Resources { get; init; }

    /// <summary>
    /// The run of every pod, per namespace and name. Empty where the adapter
    /// told no run.
    /// </summary>
    public IReadOnlyDictionary<(string Namespace, string Pod), PodRun> Runs { get; init; }
        = new Dictionary<(string Namespace, string Pod), PodRun>();

    /// <summary>
    /// The run of one pod of the cluster out of <see cref="Runs"/>: unknown for a
    /// pod of none.
    /// </summary>
    public PodRun RunOf(string @namespace, string pod) => Runs.GetValueOrDefault((@namespace, pod), PodRun.Unknown);

    /// <summary>The resources of one container, or the ones of none.</summary>
    public ContainerResources ResourcesOf(ContainerUsage container)
    {
        ArgumentNullException.ThrowIfNull(container);

        // The lookup key is the container's namespace, pod and container name, and a container
        // with no entry gets ContainerResources.None.
        return Resources.GetValueOrDefault(
            (container.Namespace, container.Pod, container.Container), ContainerResources.None);
    }
}
