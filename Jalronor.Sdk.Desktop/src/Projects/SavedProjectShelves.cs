namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Projects as the user has grouped them: named shelves, and the projects on none.
/// </summary>
public sealed record SavedProjectShelves<T>
{
    /// <summary>The named shelves in order, each with its projects.</summary>
    public required IReadOnlyList<KeyValuePair<string, IReadOnlyList<T>>> Shelves { get; init; }

    /// <summary>The projects on no shelf.</summary>
    public required IReadOnlyList<T> Loose { get; init; }

    /// <summary>No shelves: every project loose.</summary>
    public static SavedProjectShelves<T> LooseOnly(IEnumerable<T> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        return new SavedProjectShelves<T> { Shelves = [], Loose = [.. entries] };
    }
}
