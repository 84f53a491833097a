namespace ZenvoMex.Contracts.Logs;

/// <summary>A <c>WorkloadLogLine</c> event — one line a pod logged, and when, where the runtime said.</summary>
public sealed record WorkloadLogLine : WorkloadLogEvent
{
    /// <summary>The pod the line came from.</summary>
    public required string Pod { get; init; }

    /// <summary>The line itself.</summary>
    public required string Text { get; init; }

    /// <summary>When the runtime stamped the line — <c>null</c> when it did not supply one.</summary>
    public DateTimeOffset? At { get; init; }
}
