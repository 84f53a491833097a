namespace ZenvoMex.Contracts.Resources;

/// <summary>How a kind is scaled, if at all. The members mirror the domain's by name.</summary>
public enum ResourceScaling
{
    None,
    Replicas,
    Parallelism,
    Autoscaler,
}
