/*
 * Command to open an interactive terminal in one container of a pod, addressed by context,
 * namespace and pod, with a starting size.
 */
using ZenvoMex.Contracts.Terminals;
using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Application.Terminals;

public sealed record StartPodTerminal : ICommand<PodTerminalStart>
{
	public required string Context { get; init; }

	public required string Namespace { get; init; }

	public required string Pod { get; init; }

	public required string Container { get; init; }

	public required TerminalSize Size { get; init; }
}
