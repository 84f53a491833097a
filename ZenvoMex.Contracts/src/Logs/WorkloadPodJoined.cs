namespace ZenvoMex.Contracts.Logs;

/// <summary>
/// A <c>WorkloadPodJoined</c> event — a pod came to exist after the stream began, so its log joins the
/// merged stream.
/// </summary>
public sealed record WorkloadPodJoined : WorkloadLogEvent
{
    /// <summary>The pod that came to exist.</summary>
    public required string Pod { get; init; }
}
