/*
 * Outcome of a rollout pause, holding only an optional refusal.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record RolloutPause
{
    public WorkloadRefusal? Refusal { get; init; }
}
