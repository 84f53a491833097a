namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// A context as the edit dialog shows it, with the names its file offers to choose from.
/// </summary>
public sealed record EditableContext
{
    public required string Name { get; init; }

    public required string Cluster { get; init; }

    public required string User { get; init; }

    public string? Namespace { get; init; }

    /// <summary>The kubeconfig file that declares the context.</summary>
    public required string Path { get; init; }

    /// <summary>The clusters the file declares, the context's own among them.</summary>
    public required IReadOnlyList<string> Clusters { get; init; }

    /// <summary>The users the file declares, the context's own among them.</summary>
    public required IReadOnlyList<string> Users { get; init; }

    /// <summary>The file's other contexts, whose names a rename may not take.</summary>
    public required IReadOnlyList<string> OtherContexts { get; init; }
}

/// <summary>A context read for editing, or why it could not be.</summary>
public sealed record EditableContextReading
{
    public EditableContext? Context { get; init; }

    public ContextRefusal? Refusal { get; init; }
}
