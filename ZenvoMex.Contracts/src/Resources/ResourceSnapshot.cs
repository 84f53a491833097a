namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The frame payload for real resource kinds: the list of one kind together with the
/// <see cref="ResourceVersion"/> it was read at.
/// </summary>
public sealed record ResourceSnapshot : ResourceWatchEvent
{
    /// <summary>
    /// Required, so a snapshot always carries a list, even when ResourceVersion is null.
    /// </summary>
    public required ResourceList List { get; init; }

    /// <summary>The list's resourceVersion, or <c>null</c> when none was reported.</summary>
    public string? ResourceVersion { get; init; }
}
