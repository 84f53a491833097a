namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>One project as a line of the project list.</summary>
public sealed record ProjectEntry
{
    /// <summary>What the project is opened by.</summary>
    public required string Id { get; init; }

    public required string Name { get; init; }

    /// <summary>The letters of the project's badge.</summary>
    public required string Initials { get; init; }

    /// <summary>The colour of the project's badge.</summary>
    public IdentityColor Color { get; init; }

    /// <summary>A second line under the name, or null for none.</summary>
    public string? Detail { get; init; }
}
