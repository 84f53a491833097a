namespace ZenvoMex.Contracts.Logs;

// The run that ended before this container's current one started.
public sealed record PreviousContainerView
{
    /// <summary>
    /// Both required, so a previous run always has a reason and an exit code.
    /// </summary>
    public required string Reason { get; init; }
    public required int ExitCode { get; init; }
}
