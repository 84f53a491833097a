/*
 * Passes the command's context, namespace and name to the cluster gateway's resume call and turns
 * any error it reports into a refusal.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Resumes a paused rollout, so the workload goes back to rolling out the pod template it declares.
/// </summary>
public sealed record ResumeRollout : ICommand<RolloutPause>
{
    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }
}

internal sealed class ResumeRolloutHandler : ICommandHandler<ResumeRollout, RolloutPause>
{
    private readonly IClusterGateway gateway;

    public ResumeRolloutHandler(IClusterGateway gateway)
    {
        this.gateway = gateway;
    }

    public async Task<RolloutPause> HandleAsync(ResumeRollout command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var outcome = await gateway.ResumeRolloutAsync(command.Context, command.Namespace, command.Name, cancellationToken);
        // A RolloutPause with no Refusal stands for a resume the gateway accepted, so callers must
        // check Refusal to tell the two outcomes apart.
        return outcome.Error is { } error
            ? new RolloutPause { Refusal = WorkloadRefusals.Of(error) }
            : new RolloutPause();
    }
}
