namespace ZenvoMex.Contracts.Terminals;

/// <summary>
/// A terminal that will not open, with the reason in kind.  A terminal session is reachable
/// only through a live dashboard window, so every refusal names something that caller can
/// fix — there is no "not a member" to report here, because the dashboard that asked already
/// knows whose pod it inspected.
/// </summary>
public sealed record PodTerminalRefusal
{
    /// <summary>
    /// Kind lets callers branch on the refusal without parsing Message, which is text for display.
    /// </summary>
    public required PodTerminalRefusalKind Kind { get; init; }
    public required string Message { get; init; }
}
