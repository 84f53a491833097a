namespace ZenvoMex.Contracts.Logs;

/// <summary>A <c>WorkloadLogContainers</c> event — the containers the resolved pods carry.</summary>
public sealed record WorkloadLogContainers : WorkloadLogEvent
{
    /// <summary>The container names that exist across the resolved pods.</summary>
    public required IReadOnlyList<string> Names { get; init; }

    /// <summary>The container the command settled on — the chosen one, or empty to read them all.</summary>
    public required string Container { get; init; }

    /// <inheritdoc/>
    public bool Equals(WorkloadLogContainers? other) =>
        other is not null && Container == other.Container && Names.SequenceEqual(other.Names);

    /// <inheritdoc/>
    public override int GetHashCode() => HashCode.Combine(Container, Names.Count);
}
