/*
 * Looks up the terminal by id and passes the new size to its session. When Running returns no
 * session, the command does nothing and raises no error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Terminals;

internal sealed class ResizePodTerminalHandler(PodTerminals terminals) : ICommandHandler<ResizePodTerminal>
{
	public async Task HandleAsync(ResizePodTerminal command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		var session = terminals.Running(command.Terminal);
		if (session is null) return;
		await session.ResizeAsync(command.Size, cancellationToken).ConfigureAwait(false);
	}
}
