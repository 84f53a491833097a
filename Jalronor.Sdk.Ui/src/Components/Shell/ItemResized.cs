namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>A divider between two stacked items was moved: the item's new size and what its neighbour keeps.</summary>
public sealed record ItemResized<TItem>
{
    public required TItem Item { get; init; }

    public required int Size { get; init; }

    public required TItem Neighbour { get; init; }

    public required int NeighbourSize { get; init; }
}
