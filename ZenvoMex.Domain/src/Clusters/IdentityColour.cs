namespace ZenvoMex.Domain.Clusters;

/// <summary>
/// The fixed palette of cluster identity colours: an ordered set of named hues
/// every colour is drawn from. A tint is a <em>reference</em> to one of these by
/// name; the actual value is chosen by the theme.
/// </summary>
public enum IdentityColour
{
    /// <summary>
    /// Amber is value 0, so an unset or default colour is Amber.
    /// </summary>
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
