namespace ZenvoMex.Domain.Resources;

/// <summary>
/// One thing the manifest editor can offer at the cursor: a field that could go there, or the
/// value that could go in. Kept apart from rendering so it says what to offer, and a view
/// decides how it is shown.
/// </summary>
public sealed record ManifestSuggestion
{
    /// <summary>What the entry shows.</summary>
    public required string Text { get; init; }

    /// <summary>What inserting it writes at the cursor.</summary>
    public required string Insert { get; init; }

    /// <summary>The field or value type, so the suggestions can be told apart.</summary>
    public ManifestValueType? Type { get; init; }

    /// <summary>True when the entry is a value rather than a field.</summary>
    public bool IsValue { get; init; }
}
