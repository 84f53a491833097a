using ZenvoMex.Contracts.Timeline;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>
/// One moment of the history, worded for the table.
/// </summary>
public sealed record TimelineRow
{
    /// <summary>What the row was made from.</summary>
    public required TimelineEntryView Entry { get; init; }

    /// <summary>WHEN — the time of the move, as the table shows it.</summary>
    public required string When { get; init; }

    /// <summary>KIND — the wording of the kind.</summary>
    public required string Kind { get; init; }

    /// <summary>OBJECT — what the move is about.</summary>
    public required string Object { get; init; }

    /// <summary>The stable key of the entry the row was made from.</summary>
    public string Key => Entry.Key;
}
