using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>The colour a project's icon is drawn in, for the colour a project is told apart by.</summary>
public static class IdentityColors
{
    /// <summary>The two enums share their member names.</summary>
    public static ProjectColor ToProjectColor(this IdentityColor color) => Enum.Parse<ProjectColor>(color.ToString());
}
