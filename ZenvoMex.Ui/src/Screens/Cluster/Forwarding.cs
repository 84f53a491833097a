using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Contracts.Resources;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>One resource row that can be forwarded, with its target kind, its options and its sending state.</summary>
internal sealed class Forwarding
{
	public required ForwardTargetKind Kind { get; init; }
	public required ResourceSummaryView Row { get; init; }
	public required IReadOnlyList<DropdownOption> Options { get; init; }
	/// <summary>
	/// Set by the screen while a forward request for this row is in flight.
	/// </summary>
	public bool Sending { get; set; }
	/// <summary>
	/// Null when no refusal is held for this row.
	/// </summary>
	public PortForwardRefusal? Refusal { get; set; }
}
