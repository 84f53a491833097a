using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Terminals;

/// <summary>A request to end a terminal session of a pod and remove it from the terminals.</summary>
public sealed record EndPodTerminal : ICommand
{
    /// <summary>Gets the identifier of the terminal session to end.</summary>
    public required Guid Terminal { get; init; }
}

/// <summary>Ends a terminal session of a pod.</summary>
internal sealed class EndPodTerminalHandler(PodTerminals terminals) : ICommandHandler<EndPodTerminal>
{
    /// <inheritdoc/>
    public async Task HandleAsync(EndPodTerminal command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The cancellation token is not passed on, so the session is ended even when the request
        // is cancelled.
        await terminals.EndAsync(command.Terminal).ConfigureAwait(false);
    }
}
