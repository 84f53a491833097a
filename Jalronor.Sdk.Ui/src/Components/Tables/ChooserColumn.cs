namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>
/// A column listed in the column chooser.
/// </summary>
public sealed record ChooserColumn
{
    /// <summary>
    /// Records compare all three members for equality, not just Key.
    /// </summary>
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>False for columns that are listed but cannot be hidden.</summary>
    public bool Hideable { get; init; } = true;
}
