namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>Asks for the menu of the node with the id <see cref="Id"/>, at the pointer's place in CSS pixels.</summary>
public sealed record GraphMenuRequest
{
    public required string Id { get; init; }

    public double X { get; init; }

    public double Y { get; init; }
}
