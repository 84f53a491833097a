/*
 * Outcome of a workload restart, holding only an optional refusal.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record WorkloadRestart
{
    public WorkloadRefusal? Refusal { get; init; }
}
