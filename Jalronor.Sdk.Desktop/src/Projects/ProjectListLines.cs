namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The lines of the project list: each shelf's heading and projects, then the loose projects,
/// and which of them is selected.
/// </summary>
public sealed class ProjectListLines
{
    ProjectListLines(IReadOnlyList<ProjectListLine> lines, ProjectListSelection? selected)
    {
        Lines = lines;
        Selected = selected;
    }

    /// <summary>The lines in the order they are shown.</summary>
    public IReadOnlyList<ProjectListLine> Lines { get; }

    /// <summary>The projects among <see cref="Lines"/>, in order.</summary>
    public IEnumerable<ProjectEntry> Projects => Lines.Select(line => line.Project).OfType<ProjectEntry>();

    /// <summary>The selected line, when it is among the lines.</summary>
    public ProjectListSelection? Selected { get; }

    /// <summary>
    /// Lays out <paramref name="shelves"/>; with a <paramref name="search"/>, only the projects
    /// whose name holds it (ignoring case) are kept.
    /// </summary>
    public static ProjectListLines Of(
        SavedProjectShelves<ProjectEntry> shelves, string? search = null, ProjectListSelection? selected = null)
    {
        ArgumentNullException.ThrowIfNull(shelves);
        bool Kept(ProjectEntry entry) =>
            string.IsNullOrEmpty(search) || entry.Name.Contains(search, StringComparison.OrdinalIgnoreCase);
        List<ProjectListLine> lines = [];
        foreach (var (shelf, projects) in shelves.Shelves)
        {
            var kept = projects.Where(Kept).ToList();
            if (kept.Count == 0)
                continue;
            lines.Add(new ProjectListLine { Shelf = shelf });
            lines.AddRange(kept.Select(project => new ProjectListLine { Shelf = shelf, Project = project }));
        }
        lines.AddRange(shelves.Loose.Where(Kept).Select(project => new ProjectListLine { Project = project }));
        var unselected = new ProjectListLines(lines, null);
        return new ProjectListLines(lines, unselected.Resolve(selected));
    }

    /// <summary>
    /// The selection as it stands among these lines: null when its project is not listed.
    /// </summary>
    public ProjectListSelection? Resolve(ProjectListSelection? selection) =>
        selection?.Project is { } id && Projects.Any(project => project.Id == id) ? selection : null;
}

/// <summary>One line of the project list: a shelf's heading, or a project.</summary>
public sealed record ProjectListLine
{
    /// <summary>The shelf the line is on, or null for a loose project.</summary>
    public string? Shelf { get; init; }

    /// <summary>The project, or null for a shelf's heading.</summary>
    public ProjectEntry? Project { get; init; }
}
