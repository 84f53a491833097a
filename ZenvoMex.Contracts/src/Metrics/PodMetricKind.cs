namespace ZenvoMex.Contracts.Metrics;

/// <summary>What a pod's usage reading says about the pod.</summary>
public enum PodMetricKind
{
    /// <summary>The pod has figures.</summary>
    Ready,

    /// <summary>The pod is pending, or too new to have figures yet.</summary>
    Pending,

    /// <summary>The pod has ended.</summary>
    Failed,

    /// <summary>Usage could not be read at all.</summary>
    Unavailable,

    /// <summary>The pod has no figures and no reason is known.</summary>
    Unknown,
}
