namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>One kept list with the version it resumes watching from.</summary>
internal sealed record KeptList<TItem>
{
    /// <summary>Its items — the namespace's, or the shoot's when they are cluster-scoped.</summary>
    public required IReadOnlyList<TItem> Items { get; init; }

    /// <summary>Its metadata.resourceVersion — where a watch starts without relisting.</summary>
    public string? Version { get; init; }

    /// <summary>True when the list was cut short — Items is what arrived.</summary>
    public bool Truncated { get; init; }
}

/// <summary>A change out of a kept resource.</summary>
internal sealed record KeptChange<TItem>
{
    /// <summary>The kind of change.</summary>
    public required KeptChangeKind Kind { get; init; }

    /// <summary>A fresh list that replaces what the books hold, on a <see cref="KeptChangeKind.Listed"/> change.</summary>
    public KeptList<TItem>? List { get; init; }

    /// <summary>The added, changed or deleted resource.</summary>
    public TItem? Item { get; init; }

    /// <summary>The status a release is ended with.</summary>
    public int Status { get; init; }

    /// <summary>Builds the change for a fresh list the books now replace.</summary>
    public static KeptChange<TItem> Listed(KeptList<TItem> list) => new() { Kind = KeptChangeKind.Listed, List = list };

    /// <summary>Builds the change for an added or changed resource.</summary>
    public static KeptChange<TItem> Changed(TItem item) => new() { Kind = KeptChangeKind.Changed, Item = item };

    /// <summary>Builds the change for a deleted resource.</summary>
    public static KeptChange<TItem> Gone(TItem item) => new() { Kind = KeptChangeKind.Gone, Item = item };

    /// <summary>Builds the change for the end of the stream.</summary>
    public static KeptChange<TItem> Released(int status) => new() { Kind = KeptChangeKind.LetGo, Status = status };
}
