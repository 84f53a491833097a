/*
 * Streams a pod terminal's output as events. Each output chunk arrives as PodTerminalOutput, then
 * PodTerminalEnded follows with the exit code. When PodTerminals returns no running session for
 * the id, the stream ends with no events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Terminals;

internal sealed class ReadPodTerminalHandler(PodTerminals terminals)
	: IStreamQueryHandler<ReadPodTerminal, PodTerminalEvent>
{
	public async IAsyncEnumerable<PodTerminalEvent> Handle(ReadPodTerminal query,
		[EnumeratorCancellation] CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);
		var session = terminals.Running(query.Terminal);
		if (session is null) yield break;
		await foreach (var chunk in session.ReadAsync(cancellationToken).WithCancellation(cancellationToken)
			.ConfigureAwait(false))
			yield return new PodTerminalOutput(chunk);
		// Runs only after the output stream completes. If cancellation fires here or while
		// reading, EndAsync and the ended event are both skipped.
		var code = await session.Exited.WaitAsync(cancellationToken).ConfigureAwait(false);
		await terminals.EndAsync(query.Terminal).ConfigureAwait(false);
		yield return new PodTerminalEnded(code);
	}
}
