using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>Lays out the discovered kinds, given the layout made before.</summary>
internal sealed record LayResourceKinds : IQuery<ResourceKindsLayout>
{
	/// <remarks>
	/// Compared by reference rather than by member equality.
	/// </remarks>
	public required IReadOnlyList<ResourceKindView> Kinds { get; init; }

	/// <remarks><see langword="null"/> before the first layout.</remarks>
	public ResourceKindsLayout? Before { get; init; }
}
