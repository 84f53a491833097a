namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The fixed palette a project's badge is coloured from. A colour is a reference to one of these
/// by name; the theme chooses the value. The members match the domain's identity colours name by
/// name, so one converts to the other by name.
/// </summary>
public enum IdentityColor
{
    /// <summary>Amber is value 0, so an unset colour is Amber.</summary>
    Amber,

    Rust,

    Olive,

    Grass,

    Ocean,

    Sky,

    Cobalt,

    Violet,

    Plum,
}
