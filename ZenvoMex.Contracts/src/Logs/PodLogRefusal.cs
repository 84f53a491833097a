namespace ZenvoMex.Contracts.Logs;

// A client-side refusal, not a cluster failure: it is raised before `kubectl` runs, and says
// the parameters were never sent so the UI can tell the two apart.
public sealed record PodLogRefusal
{
    /// <summary>
    /// Lets a consumer branch on the refusal without parsing the Message text.
    /// </summary>
    public required PodLogRefusalKind Kind { get; init; }

    // Already formatted for line 2 of the log exchange, in the same language as
    // `PodDetailsRefusal.Message`.
    public required string Message { get; init; }
}
