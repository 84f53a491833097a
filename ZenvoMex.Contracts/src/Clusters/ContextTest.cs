using Jalronor.Sdk.Desktop.Connections;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// What testing a drafted context found: the draft refused, the cluster not reached, or the
/// version of the cluster it reached.
/// </summary>
public sealed record ContextTest
{
    /// <summary>Why the draft itself was refused, before anything was reached.</summary>
    public ContextRefusal? Refusal { get; init; }

    /// <summary>Why the cluster was not reached.</summary>
    public ConnectionRefusal? Connection { get; init; }

    /// <summary>The version the reached cluster reported.</summary>
    public string? Version { get; init; }
}
