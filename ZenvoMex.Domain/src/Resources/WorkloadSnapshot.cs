namespace ZenvoMex.Domain.Resources;

/// <summary>One Deployment or StatefulSet, judged by whether it reached its desired replicas.</summary>
/// <param name="Ready">The replicas ready now.</param>
/// <param name="Desired">The replicas the spec asks for.</param>
/// <param name="ProgressDeadlineExceeded">A Deployment's own account of a rollout it gave up on.</param>
/// <param name="Paused">An operator suspended it, so it will not move on its own.</param>
public sealed record WorkloadSnapshot : ResourceSnapshot
{
    /// <summary>
    /// Ready below Desired, say 2 of 3, means the spec is not yet met.
    /// </summary>
    public required int Ready { get; init; }
    public required int Desired { get; init; }
    /// <summary>
    /// Only a Deployment has a progress deadline, so a StatefulSet leaves this false.
    /// </summary>
    public bool ProgressDeadlineExceeded { get; init; }
    public bool Paused { get; init; }
}
