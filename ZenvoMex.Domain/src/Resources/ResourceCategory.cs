namespace ZenvoMex.Domain.Resources;

// The categories resource kinds are grouped under.
public enum ResourceCategory
{
    /// <summary>
    /// Workloads is value 0, so an unassigned category reads as Workloads.
    /// </summary>
    Workloads,
    Network,
    Configuration,
    Storage,
    AccessControl,
    Cluster,
    Custom,
}
