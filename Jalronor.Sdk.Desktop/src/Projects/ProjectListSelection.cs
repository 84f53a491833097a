namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The line selected in the project list.</summary>
public sealed record ProjectListSelection
{
    /// <summary>The id of the selected project.</summary>
    public string? Project { get; init; }

    public static ProjectListSelection OfProject(string id)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        return new ProjectListSelection { Project = id };
    }
}
