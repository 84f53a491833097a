/*
 * Carries a dialog's width and height as an immutable record compared by value.
 */
namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// Both properties are required, so callers must set them in an object initializer.
/// </summary>
public sealed record DialogSize()
{
    /// <summary>Dialog width.</summary>
    public required int Width { get; init; }

    /// <summary>Dialog height.</summary>
    public required int Height { get; init; }
}
