using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Editor;

namespace ZenvoMex.Ui.Components.Editor;

/// <summary>
/// A completion as the editor's host asks for one: the function that answers
/// it (<see cref="Complete"/>), the manifest text (<see cref="Yaml"/>) and the
/// caret's <see cref="Line"/> and <see cref="Column"/> within it.
/// </summary>
internal sealed record DrawManifestCompletion
    : IQuery<CodeCompletion>
{
    /// <summary>
    /// Complete takes a string, two ints and a cancellation token, the same shapes as Yaml, Line
    /// and Column here.
    /// </summary>
    public required Func<string, int, int, CancellationToken, Task<ZenvoMex.Contracts.Resources.ManifestCompletion>>
        Complete { get; init; }

    public required string Yaml { get; init; }

    public required int Line { get; init; }

    public required int Column { get; init; }
}
