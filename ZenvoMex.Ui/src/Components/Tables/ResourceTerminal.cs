namespace ZenvoMex.Ui.Components.Tables;

using ZenvoMex.Contracts.Resources;

// A confirmed exec target: the row plus its container (null for the default container).
public sealed record ResourceTerminal
{
    public required ResourceSummaryView Row { get; init; }

    public string? Container { get; init; }
}
