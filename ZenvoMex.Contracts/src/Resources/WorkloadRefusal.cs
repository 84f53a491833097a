namespace ZenvoMex.Contracts.Resources;

/// <summary>A refused workload action: guard code + explanation.</summary>
public sealed record WorkloadRefusal
{
    /// <summary>
    /// Both members are required, so a refusal always has a kind and a message.
    /// </summary>
    public required WorkloadRefusalKind Kind { get; init; }
    public required string Message { get; init; }
}
