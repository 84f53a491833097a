namespace ZenvoMex.Domain.Resources;

/// <summary>
/// Which scale gesture a kind admits: replicas are settable, Jobs pin
/// parallelism, an autoscaler owns its count.
/// </summary>
public enum Scaling
{
    /// <summary>
    /// None is value 0, so a default Scaling admits no scale gesture.
    /// </summary>
    None,
    Replicas,
    Parallelism,
    Autoscaler,
}
