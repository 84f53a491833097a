namespace ZenvoMex.Contracts.Resources;

/// <summary>The result of dry-running an apply: either the result to be reviewed, the refusal, or the taken fields.</summary>
public sealed record ResourceApplicationPreview
{
    public ResourceIdentity? Identity { get; init; }
    public string? Current { get; init; }
    public string? Result { get; init; }
    public string? Version { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a preview with no conflicting fields needs no null check.
    /// </summary>
    public IReadOnlyList<ResourceFieldConflict> Taken { get; init; } = [];
    public ResourceApplyRefusal? Refusal { get; init; }
}
