using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Components.Tables;

/// <summary>
/// One live resource, and which part of it the table's copy button is to copy.
/// </summary>
public sealed record ResourceCopy
{
    /// <summary>The row the copy button was pressed on.</summary>
    public required ResourceSummaryView Row { get; init; }

    /// <summary>Which of the row's parts to copy.</summary>
    public required CopiedPart Part { get; init; }
}
