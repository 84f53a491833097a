namespace ZenvoMex.Contracts.Logs;

/// <summary>Where a downloaded log was saved, or why it was not.</summary>
public sealed record PodLogDownload
{
    /// <summary>The saved file; null when nothing was saved, also when the user cancelled.</summary>
    public string? Path { get; init; }

    public PodLogRefusal? Refusal { get; init; }
}
