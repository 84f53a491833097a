namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>Which way a graph reads: where an edge's start sits from its end.</summary>
public enum GraphDirection
{
    LeftToRight,
    TopToBottom,
}
