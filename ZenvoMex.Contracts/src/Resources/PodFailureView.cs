namespace ZenvoMex.Contracts.Resources;

/// <summary>A pod that is present but not running and ready, with the reason it is not.</summary>
public sealed record PodFailureView
{
    public required string Pod { get; init; }
    /// <summary>
    /// Required here, unlike NamedResource, because a pod always belongs to a namespace rather than
    /// being cluster-scoped.
    /// </summary>
    public required string Namespace { get; init; }

    /// <summary>The failing container, when the cause is container-specific.</summary>
    public string? Container { get; init; }

    /// <summary>Why it is failing — e.g. <c>ImagePullBackOff</c> or <c>Unschedulable</c>.</summary>
    public required string Reason { get; init; }
}
