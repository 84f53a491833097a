namespace ZenvoMex.Contracts.Logs;

// The client declined before contacting the cluster, so it never touched `kubectl`.
public sealed record PodLogRefused : PodLogEvent
{
    /// <summary>
    /// Required, so a refusal event always carries its kind and message.
    /// </summary>
    public required PodLogRefusal Refusal { get; init; }
}
