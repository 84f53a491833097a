namespace ZenvoMex.Contracts.Logs;

// What the Logs screen shows once "Containers" is clicked: the picker's content.
public sealed record PodContainerList
{
    /// <summary>
    /// Defaults to an empty list, not null, so an empty picker needs no null check.
    /// </summary>
    public IReadOnlyList<PodContainerView> Containers { get; init; } = [];

    // Set when refresh failed while known containers are being kept on screen. Present
    // only alongside active streams, which the list's shrinking would otherwise hide.
    public PodLogRefusal? Refusal { get; init; }
}
