namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// Why a kubeconfig refused to read or change a context: what the refusal is, the message it
/// carries, and the subject it names. Filled in after construction, one member at a time.
/// </summary>
public sealed record ContextRefusal
{
    public ContextRefusalKind Kind { get; set; }

    public string Message { get; set; } = string.Empty;

    /// <summary>The name the refusal is about, or null when it names none.</summary>
    public string? Subject { get; set; }
}

/// <summary>One kind for each refusal code a change of a context can be met with.</summary>
public enum ContextRefusalKind
{
    UnknownContext,
    UnreadableFile,
    UnwritableFile,
    UnknownFile,
    EmptyName,
    DuplicateName,
    UnknownCluster,
    UnknownUser,
    EmptyClusterName,
    DuplicateCluster,
    InvalidServer,
    UnreadableAuthority,
    EmptyUserName,
    DuplicateUser,
    EmptyToken,
}
