using System.Collections.Generic;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace ZenvoMex.Ui.Components.Logs;

public sealed record LogViewSource
{
	public required string Name { get; init; }
	public required ProjectColor Color { get; init; }
}
internal sealed record LogViewRow
{
	/// <summary>
	/// Continuation is part of the key, so two rows with the same Line but different Continuation values
	/// have distinct keys.
	/// </summary>
	public required (long Line, int Continuation) Key { get; init; }
	public required string Text { get; init; }

	public string Time { get; init; } = "";
	public LogViewSource Source { get; init; }
	public bool IsNotice { get; init; }
	public string Message { get; init; } = "";
	public bool IsEnd { get; init; }
	public bool IsWrapped { get; init; }
	public IReadOnlyList<LogViewPiece> Pieces { get; init; } = [];
}
