/*
 * Sends typed text to a kept terminal session, doing nothing when PodTerminals has no running
 * session for the id.
 */
using Jalronor.Sdk.Application.Handlers;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvoMex.Application.Terminals;

internal sealed class TypeIntoPodTerminalHandler(PodTerminals terminals) : ICommandHandler<TypeIntoPodTerminal>
{
	public async Task HandleAsync(TypeIntoPodTerminal command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		var session = terminals.Running(command.Terminal);
		if (session is null) return;
		// Text is encoded as UTF-8 before writing, so an empty string still leads to a write of an
		// empty array.
		await session.WriteAsync(Encoding.UTF8.GetBytes(command.Text), cancellationToken).ConfigureAwait(false);
	}
}
