using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Logs;

/// <summary>A pod's containers as the cluster states them, or why they could not be read (<c>logs.md</c> "Logs Tab")</summary>
public sealed class PodContainersReading
{
    /// <summary>
    /// Only Read and Failed build a reading, so a failure always has no containers.
    /// </summary>
    private PodContainersReading(IReadOnlyList<PodContainer> containers, Result outcome)
    {
        Containers = containers;
        Outcome = outcome;
    }

    /// <summary>The containers, init containers first, each group in the order the pod declares them</summary>
    public IReadOnlyList<PodContainer> Containers { get; }

    /// <summary>Whether the pod could be read</summary>
    public Result Outcome { get; }

    /// <summary>The containers read</summary>
    public static PodContainersReading Read(IReadOnlyList<PodContainer> containers)
    {
        ArgumentNullException.ThrowIfNull(containers);
        return new PodContainersReading(containers, Result.Success());
    }

    /// <summary>The pod could not be read, for the reason given</summary>
    public static PodContainersReading Failed(Error error) => new([], Result.Failure(error));
}

/// <summary>One container of a pod</summary>
public sealed record PodContainer
{
    public required string Name { get; init; }

    /// <summary>Whether it runs before the pod's containers start</summary>
    public bool IsInit { get; init; }

    public ContainerPhase Phase { get; init; }

    public int Restarts { get; init; }

    /// <summary>How its previous run ended, when it has one</summary>
    public ContainerTermination? LastTermination { get; init; }
}

/// <summary>How a container's run ended</summary>
public sealed record ContainerTermination
{
    public required string Reason { get; init; }

    public int ExitCode { get; init; }
}
