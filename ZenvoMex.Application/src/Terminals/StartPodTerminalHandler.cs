/*
 * Opens a pod terminal by dispatching an OpenPodTerminal command with the same fields. It then
 * returns either the refusal or the id that PodTerminals.Keep gives for the new session. The read,
 * type and resize commands use that id.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvoMex.Application.Terminals;

internal sealed class StartPodTerminalHandler(IDispatcher dispatcher, PodTerminals terminals)
	: ICommandHandler<StartPodTerminal, PodTerminalStart>
{
	public async Task<PodTerminalStart> HandleAsync(StartPodTerminal command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		var opening = await dispatcher.SendAsync(new OpenPodTerminal
		{
			Context = command.Context,
			Namespace = command.Namespace,
			Pod = command.Pod,
			Container = command.Container,
			Size = command.Size,
		}, cancellationToken).ConfigureAwait(false);
		// A null session counts as a refusal: Refusal is passed on and Terminal stays unset.
		var session = opening.Session;
		return session is null
			? new PodTerminalStart { Refusal = opening.Refusal }
			: new PodTerminalStart { Terminal = terminals.Keep(session) };
	}
}
