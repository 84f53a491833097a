/*
 * Immutable summary of a search's match count, current match and validity.
 */
namespace Jalronor.Sdk.Ui.Components.Editor;


public sealed record SearchMatches {
    public required int Total { get; init; }
    public required int Current { get; init; }
    public required bool Invalid { get; init; }

    /// <summary>
    /// Shared empty result: no matches, and not invalid.
    /// </summary>
    public static SearchMatches None { get; } = new() { Total = 0, Current = 0, Invalid = false };
}
