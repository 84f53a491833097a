/*
 * Pauses a rollout through the cluster gateway and turns the gateway's result into a RolloutPause,
 * which carries a refusal only when the gateway reports an error.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

internal sealed class PauseRolloutHandler : ICommandHandler<PauseRollout, RolloutPause>
{
    private IClusterGateway _gateway;

    public PauseRolloutHandler(IClusterGateway gateway)
    {
        _gateway = gateway;
    }

    public async Task<RolloutPause> HandleAsync(PauseRollout command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var result = await _gateway.PauseRolloutAsync(command.Context, command.Namespace, command.Name, cancellationToken);

        var refused = result.Error;

        // A success yields an empty RolloutPause with no Refusal; an error is mapped through
        // WorkloadRefusals.
        return refused is null
            ? new RolloutPause()
            : new RolloutPause { Refusal = WorkloadRefusals.Of(refused) };
    }
}
