/*
 * Defines a command that carries an address and a handler that passes it, with the caller's
 * cancellation token, straight to the registered external-link opener, returning that task
 * unawaited.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Links;

/// <summary>Opens <see cref="Address"/> in the system's browser.</summary>
public sealed record OpenExternalLink(Uri Address) : ICommand;

internal sealed class OpenExternalLinkHandler(IExternalLinks links) : ICommandHandler<OpenExternalLink>
{
    public Task HandleAsync(OpenExternalLink command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return links.OpenAsync(command.Address, cancellationToken);
    }
}
