/*
 * Command to resize the terminal identified by Terminal to the given Size.
 */
using System;
using ZenvoMex.Contracts.Terminals;
using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Application.Terminals;

public sealed record ResizePodTerminal : ICommand
{
	public required Guid Terminal { get; init; }

	public required TerminalSize Size { get; init; }
}
