namespace ZenvoMex.Contracts.Resources;

/// <summary>The resources of one kind, or why they could not be listed.</summary>
public sealed record ResourceList
{
    /// <summary>Empty for a refused list.</summary>
    public required IReadOnlyList<ResourceSummaryView> Items { get; init; }

    /// <summary>True when the server held more than were listed.</summary>
    public bool IsTruncated { get; init; }

    public ResourceListRefusal? Refusal { get; init; }
}
