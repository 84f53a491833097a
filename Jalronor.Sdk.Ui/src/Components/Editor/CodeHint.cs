namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>A text drawn at the end of a line of the document; the line counts from one.</summary>
public sealed record CodeHint
{
    public required int Line { get; init; }

    public required string Text { get; init; }
}
