namespace ZenvoMex.Application.Forwarding;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

/// <summary>Stops one forwarding of a port by its id.</summary>
public sealed record StopPortForward : ICommand
{
    /// <summary>The forwarding to stop, by its id — so that another one is never stopped by mistake.</summary>
    public required Guid Forward { get; init; }
}

/// <summary>Stops one port forwarding, if it still stands.</summary>
internal sealed class StopPortForwardHandler(ActivePortForwards forwards) : ICommandHandler<StopPortForward>
{
    /// <summary>
    /// Not on the caller's token: a forwarding that has already ended, or that has just been stopped elsewhere, makes
    /// this nothing — and surfacing that as a failure would be surfacing an outcome the caller did not ask about.
    /// </summary>
    public Task HandleAsync(StopPortForward command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The caller's token is deliberately not passed: stopping a forward that is gone or
        // already stopping is a quiet no-op, not a failure.
        return forwards.StopAsync(command.Forward);
    }
}
