/*
 * Command carrying text to send as input to a terminal.
 */
using System;
using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Application.Terminals;

public sealed record TypeIntoPodTerminal : ICommand
{
	public required Guid Terminal { get; init; }

	public required string Text { get; init; }
}
