namespace ZenvoMex.Contracts.Logs;

/// <summary>
/// A <c>WorkloadPodLogEnded</c> event — a pod's log stopped before its pod went, so the stream kept
/// following the others.
/// </summary>
public sealed record WorkloadPodLogEnded : WorkloadLogEvent
{
    /// <summary>The pod whose log stopped on its own.</summary>
    public required string Pod { get; init; }

    /// <summary>
    /// The refusal for that pod alone — <c>null</c> when the stream simply ended.
    /// </summary>
    public PodLogRefusal? Refusal { get; init; }
}
