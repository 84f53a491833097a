namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The stable id of a saved project.</summary>
public readonly record struct SavedProjectId(Guid Value)
{
    public override string ToString() => Value.ToString("N");
}
