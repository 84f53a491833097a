namespace ZenvoMex.Domain.Topology;

/// <summary>
/// The kind of relationship an edge describes.
/// </summary>
public enum TopologyRelation
{
    /// <summary>An ingress sends traffic to a service.</summary>
    Routes,
    /// <summary>A service sends traffic to pods carrying its selector.</summary>
    Selects,
    /// <summary>A controller owns another resource.</summary>
    Owns,
    /// <summary>An autoscaler scales a workload.</summary>
    Scales,
    /// <summary>A pod mounts a claim, config map, or secret.</summary>
    Mounts,
    /// <summary>A claim is bound to the volume that holds its storage.</summary>
    Binds,
    /// <summary>A pod runs as a service account.</summary>
    RunsAs,
    /// <summary>A pod runs on a node.</summary>
    RunsOn,
    /// <summary>A network policy isolates a namespace.</summary>
    Isolates,
}
