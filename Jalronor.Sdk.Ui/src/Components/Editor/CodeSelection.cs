namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>The range the editor selects when it opens, as character offsets into the document.</summary>
public sealed record CodeSelection
{
    public required int From { get; init; }

    public required int To { get; init; }
}
