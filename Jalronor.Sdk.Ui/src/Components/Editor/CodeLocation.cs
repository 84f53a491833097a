namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>A place in the document as the editor shows it; line and column count from one.</summary>
public sealed record CodeLocation
{
    /// <summary>The whole document.</summary>
    public required string Text { get; init; }

    public required int Line { get; init; }

    public required int Column { get; init; }
}
