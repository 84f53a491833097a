namespace ZenvoMex.Domain.Resources;

/// <summary>
/// A ReplicaSet's ready and desired replica counts, as distinct from <see cref="PodSnapshot"/>, which is what a single pod
/// reports about itself.
/// </summary>
/// <remarks>
/// <see cref="Owner"/> names the workload the ReplicaSet belongs to, when it has one.
/// </remarks>
public sealed record ReplicaSetSnapshot : ResourceSnapshot
{
    /// <summary>
    /// Unlike Replicas, these are plain ints, and nothing here bounds them or relates Ready to
    /// Desired.
    /// </summary>
    public required int Ready { get; init; }
    public required int Desired { get; init; }
    public string? Owner { get; init; }
}
