/*
 * Command that names one rollout by cluster context, namespace and name so that it can be paused.
 */
using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record PauseRollout : ICommand<RolloutPause>
{
    public required string Context { get; init; }
    public required string Namespace { get; init; }
    public required string Name { get; init; }
}
