using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Forwarding;

namespace ZenvoMex.Application.Forwarding;

/// <summary>
/// The ports a pod or service publishes that could be forwarded — name and number only — or the structured way the cluster could
/// not say.
/// </summary>
public sealed record ListForwardablePorts : IQuery<ForwardablePortList>
{
    /// <summary>The cluster context the set is read from.</summary>
    public required string Context { get; init; }

    /// <summary>Whether the chosen thing is a pod or a service.</summary>
    public required ForwardTargetKind Kind { get; init; }

    /// <summary>The namespace the chosen thing lives in.</summary>
    public required string Namespace { get; init; }

    /// <summary>The name of the chosen pod or service.</summary>
    public required string Name { get; init; }
}
