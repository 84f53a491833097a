using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>The set being resized, the count it is at, and any refusal to take the next size.</summary>
internal sealed class Scaling
{
    public required ResourceKindView Kind { get; init; }

    public required ResourceSummaryView Row { get; init; }

    public required int Current { get; init; }

    public bool Sending { get; set; }

    public string? Refusal { get; set; }
}
