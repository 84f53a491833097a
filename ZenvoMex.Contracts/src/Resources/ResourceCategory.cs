namespace ZenvoMex.Contracts.Resources;

/// <summary>The group a kind is listed under. The members mirror the domain's by name.</summary>
public enum ResourceCategory
{
    Workloads,
    Network,
    Configuration,
    Storage,
    AccessControl,
    Cluster,
    Custom,
}
