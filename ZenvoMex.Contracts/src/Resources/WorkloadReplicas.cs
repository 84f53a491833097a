namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The replica count of the object a scale targets; <c>null</c> Replicas with a refusal when the
/// count cannot be confirmed.
/// </summary>
public sealed record WorkloadReplicas
{
    /// <summary>
    /// Zero is a real count, distinct from null, so check Refusal first.
    /// </summary>
    public int? Replicas { get; init; }
    public WorkloadRefusal? Refusal { get; init; }
}
