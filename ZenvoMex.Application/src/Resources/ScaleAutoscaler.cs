/*
 * Checks the requested fewest and most pods through AutoscalerBounds.Of and refuses a pair it
 * rejects, quoting both numbers back to the caller. An accepted pair is written to the named
 * HorizontalPodAutoscaler through the gateway, and whatever the gateway returns is shaped into the
 * response by AutoscalerBoundsViews.Of.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Sets how many pods an autoscaler may run, between a fewest and a most.
/// </summary>
public sealed record ScaleAutoscaler : ICommand<AutoscalerBoundsView>
{
    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required string Name { get; init; }

    public required int Least { get; init; }

    public required int Most { get; init; }
}

internal sealed class ScaleAutoscalerHandler : ICommandHandler<ScaleAutoscaler, AutoscalerBoundsView>
{
    private readonly IClusterGateway gateway;

    public ScaleAutoscalerHandler(IClusterGateway gateway)
    {
        this.gateway = gateway;
    }

    public async Task<AutoscalerBoundsView> HandleAsync(ScaleAutoscaler command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var bounds = AutoscalerBounds.Of(command.Least, command.Most);
        // A null from Of means the pair was rejected; the message describes the allowed range,
        // under which a request of 5 to 3 falls outside because its fewest exceeds its most.
        if (bounds is null)
        {
            return new AutoscalerBoundsView
            {
                Refusal = WorkloadRefusals.Of(
                    WorkloadRefusalKind.OutOfRange,
                    $"Telnerix keeps an autoscaler between a fewest from 1 up to the most, and a most up to 1000, and was asked for {command.Least} to {command.Most}.")
            };
        }

        // The resource type is fixed to HorizontalPodAutoscalers, so Name is looked up among
        // autoscalers only.
        var written = await gateway.SetAutoscalerBoundsAsync(
            command.Context,
            ResourceKinds.HorizontalPodAutoscalers.Type,
            command.Namespace,
            command.Name,
            bounds,
            cancellationToken);

        return AutoscalerBoundsViews.Of(written);
    }
}
