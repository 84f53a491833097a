using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Domain.Topology;

/// <summary>What the topology graph is drawn from—a resource, reduced to its kind and location.</summary>
/// <remarks>
///     <para>
///         Reads <see cref="Observation" /> rather than the manifest for the same reason
///         <see cref="ContainerImages" /> does: a resource is where the application <b>is</b>, and a
///         file is where it was <b>intended</b> to be.
///     </para>
///     <para>
///         Carried as a record rather than a tuple because it is compared (adjacency is found by
///         matching endpoints) and because the kinds are named here once rather than repeated at
///         every site that constructs or inspects one.
///     </para>
/// </remarks>
public sealed record TopologyResource
{
    /// <summary>A group of pods, sharing one template.</summary>
    public const string PodGroup = "PodGroup";

    /// <summary>A running pod.</summary>
    public const string Pod = "Pod";

    /// <summary>Network exposure for a set of pods.</summary>
    public const string Service = "Service";

    /// <summary>HTTP routing to a service.</summary>
    public const string Ingress = "Ingress";

    /// <summary>Non-secret configuration.</summary>
    public const string ConfigMap = "ConfigMap";

    /// <summary>Sensitive material.</summary>
    public const string Secret = "Secret";

    /// <summary>Requested storage.</summary>
    public const string PersistentVolumeClaim = "PersistentVolumeClaim";

    /// <summary>Actual storage backing a claim.</summary>
    public const string PersistentVolume = "PersistentVolume";

    /// <summary>The identity a workload's pods run as.</summary>
    public const string ServiceAccount = "ServiceAccount";

    /// <summary>The machine a pod was scheduled on.</summary>
    public const string Node = "Node";

    /// <summary>A rule about traffic between pods.</summary>
    public const string NetworkPolicy = "NetworkPolicy";

    /// <summary>Something scaling a workload on observed load.</summary>
    public const string HorizontalPodAutoscaler = "HorizontalPodAutoscaler";

    /// <summary>What kind of thing this is—one of the constants above.</summary>
    public required string Kind { get; init; }

    /// <summary>Its namespace, when it has one—cluster-scoped things and granted references have none.</summary>
    public string? Namespace { get; init; }

    /// <summary>Its name.</summary>
    public required string Name { get; init; }

    /// <summary>Builds one by kind constant.</summary>
    public static TopologyResource Of(string kind, string? @namespace, string name) =>
        new() { Kind = kind, Namespace = @namespace, Name = name };
}
