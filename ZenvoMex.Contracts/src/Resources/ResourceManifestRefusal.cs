namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The refusal reason of an absent or unusable manifest: its kind and the message shown to the
/// operator.
/// </summary>
public sealed record ResourceManifestRefusal
{
    /// <summary>
    /// Required, so every refusal carries a kind.
    /// </summary>
    public required ResourceManifestRefusalKind Kind { get; init; }

    public required string Message { get; init; }
}
