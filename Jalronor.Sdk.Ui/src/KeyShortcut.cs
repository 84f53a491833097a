namespace Jalronor.Sdk.Ui;

/// <summary>
///     Represents a keyboard shortcut configuration.
/// </summary>
public sealed record KeyShortcut
{
    /// <summary>
    ///     The key (e.g., "k", "ArrowDown", "Home").
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    ///     Whether the Command/Control key should be pressed.
    /// </summary>
    public bool Command { get; init; }

    /// <summary>
    ///     Whether the Shift key should be pressed.
    /// </summary>
    public bool Shift { get; init; }

    /// <summary>
    ///     Whether the Alt key should be pressed.
    /// </summary>
    public bool Alt { get; init; }
}
