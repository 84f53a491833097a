namespace ZenvoMex.Contracts.Forwarding;

/// <summary>Why the command could not be given.</summary>
/// <remarks>
/// Two places can refuse one — shaping the request and running kubectl — and the page has to tell
/// them apart to say the right thing: nothing was asked of the cluster, or the cluster said no.
/// </remarks>
public sealed record PortForwardRefusal
{
    /// <summary>What prevented it.</summary>
    public required PortForwardRefusalKind Kind { get; init; }

    /// <summary>A message to show — and nothing more.</summary>
    /// <remarks>Never the kubeconfig behind it, a credential in it, or the token kubectl wrote.</remarks>
    public required string Message { get; init; }
}
