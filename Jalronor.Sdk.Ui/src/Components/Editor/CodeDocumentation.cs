/*
 * Immutable documentation record; only Header is required, while Hint and Text may be null.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

public sealed record CodeDocumentation
{
    public required string Header { get; init; }

    public string? Hint { get; init; }

    public string? Text { get; init; }

    /// <summary>
    /// Left unset, this holds the enum's zero value.
    /// </summary>
    public CodeDocumentationStyle Style { get; init; }
}
