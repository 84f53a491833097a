namespace ZenvoMex.Application.Logs;

/// <summary>Where a container stands in its lifecycle (`container-lifecycle.md` "Container States")</summary>
public enum ContainerPhase
{
    /// <summary>Not started yet - creating, unable to create or waiting</summary>
    Waiting,

    /// <summary>Its process is running</summary>
    Running,

    /// <summary>Its process has ended</summary>
    Terminated,
}

/// <summary>What one entry of a followed log is (`logs.md` "Functionality")</summary>
public enum PodLogEntryKind
{
    /// <summary>One line the container printed</summary>
    Line,

    /// <summary>The stream has ended</summary>
    Ended,

    /// <summary>The cluster did not allow the read</summary>
    Forbidden,

    /// <summary>The pod or the container is not there</summary>
    NotFound,

    /// <summary>The container has no process to read lines from - the entry's reason says why (`logs.md` "Attention")</summary>
    NotStarted,

    /// <summary>The read failed</summary>
    Failed,
}

/// <summary>One entry of a followed log: a line the container printed, the end of the stream, or why it cannot be read (`logs.md` "Functionality")</summary>
public sealed record PodLogEntry
{
    /// <summary>What the entry is</summary>
    public required PodLogEntryKind Kind { get; init; }

    /// <summary>The line's text, or the refusal's reason; empty for the end</summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>When the line was written, where timestamps were asked for</summary>
    public DateTimeOffset? At { get; init; }

    /// <summary>One line the container printed</summary>
    public static PodLogEntry Line(string text, DateTimeOffset? at = null) => new() { Kind = PodLogEntryKind.Line, Text = text, At = at };

    /// <summary>The stream has ended</summary>
    public static PodLogEntry Ended() => new() { Kind = PodLogEntryKind.Ended };

    /// <summary>The log cannot be read, for the reason given</summary>
    public static PodLogEntry Refused(PodLogEntryKind kind, string message) => new() { Kind = kind, Text = message };
}
