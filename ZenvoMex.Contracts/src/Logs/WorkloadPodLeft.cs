namespace ZenvoMex.Contracts.Logs;

/// <summary>
/// A <c>WorkloadPodLeft</c> event — a pod went, so its log leaves the merged stream while the rest keep
/// following.
/// </summary>
public sealed record WorkloadPodLeft : WorkloadLogEvent
{
    /// <summary>The pod that went.</summary>
    public required string Pod { get; init; }
}
