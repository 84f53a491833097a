/*
 * Immutable record of the completion options offered at one line and column position.
 */
using System.Collections.Generic;

namespace Jalronor.Sdk.Ui.Components.Editor;

public sealed record CodeCompletion
{
    public required int Line { get; init; }

    public required int Column { get; init; }

    public required IReadOnlyList<CodeCompletionOption> Options { get; init; }
}
