namespace ZenvoMex.Application.Forwarding;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

/// <summary>Stops every port forwarding the app holds, which is what ends them with the app.</summary>
public sealed record StopPortForwards : ICommand;

/// <summary>Stops all port forwardings, for when the app ceases.</summary>
internal sealed class StopPortForwardsHandler(ActivePortForwards forwards) : ICommandHandler<StopPortForwards>
{
    /// <summary>
    /// Not on the caller's token: it is asked only when the app ceases, when the result has nowhere left to go and
    /// the work must not be abandoned with it.
    /// </summary>
    public Task HandleAsync(StopPortForwards command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // No token is passed, so shutdown cannot cut the stopping short and leave forwards open
        // after the app exits.
        return forwards.StopAllAsync();
    }
}
