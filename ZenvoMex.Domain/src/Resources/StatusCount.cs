namespace ZenvoMex.Domain.Resources;

/// <summary>The number behind a status cell, and what one reads as.</summary>
public sealed record StatusCount
{
    /// <summary>What <see cref="Value"/> counts.</summary>
    public required StatusCountUnit Unit { get; init; }

    /// <summary>The number itself.</summary>
    public required int Value { get; init; }

    /// <summary>The lower bound <see cref="Value"/> is compared against, if any.</summary>
    public int? Least { get; init; }

    /// <summary>The upper bound <see cref="Value"/> is compared against, if any.</summary>
    public int? Most { get; init; }
}
