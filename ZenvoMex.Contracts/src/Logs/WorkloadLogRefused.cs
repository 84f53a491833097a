namespace ZenvoMex.Contracts.Logs;

/// <summary>A <c>WorkloadLogRefused</c> event — the pods could not be resolved, so the stream ends here.</summary>
public sealed record WorkloadLogRefused : WorkloadLogEvent
{
    /// <summary>Why the cluster could not resolve the pods.</summary>
    public required PodLogRefusal Refusal { get; init; }
}
