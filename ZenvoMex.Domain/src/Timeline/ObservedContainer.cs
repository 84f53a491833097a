using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Domain.Timeline;

/// <summary>A container within a pod, with how it last ended.</summary>
public sealed record ObservedContainer
{
    /// <summary>Its name, as Kubernetes gives it.</summary>
    public required string Name { get; init; }

    /// <summary>How often it has restarted.</summary>
    public int Restarts { get; init; }

    /// <summary>How it last ended, when it has.</summary>
    public ContainerEnd LastEnd { get; init; }
}
