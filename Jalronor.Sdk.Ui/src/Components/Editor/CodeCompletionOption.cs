/*
 * One immutable completion option; Label and Insert must be set, while Detail may stay null.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;

public sealed record CodeCompletionOption
{
    public required string Label { get; init; }

    public required string Insert { get; init; }

    public string? Detail { get; init; }

    public bool IsValue { get; init; }
}
