using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// One inline edit over a boundary of a table: the resource it is for, the bounds it must stay within, and
/// how its patch went.
/// </summary>
internal sealed class Bounding
{
    /// <summary>The resource the edit is for.</summary>
    public required ResourceSummaryView Row { get; init; }

    /// <summary>The least the boundary may be.</summary>
    public required int Least { get; init; }

    /// <summary>The most the boundary may be.</summary>
    public required int Most { get; init; }

    /// <summary>While the patch is on its way.</summary>
    public bool Sending { get; set; }

    /// <summary>Why the last patch did not take, or null.</summary>
    public string? Refusal { get; set; }
}
