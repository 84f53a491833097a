/*
 * Carries one manifest problem as plain data: its kind and severity, optional details such as the
 * expected type or allowed values, and the span it covers.
 */
namespace ZenvoMex.Contracts.Resources;

/// <summary>A manifest problem rendered safely for UI display.</summary>
public sealed record ManifestProblem
{
    public required ManifestProblemKind Kind { get; init; }
    public required ManifestProblemSeverity Severity { get; init; }
    public string? Subject { get; init; }
    public ManifestValueType? Expected { get; init; }
    /// <summary>
    /// Defaults to an empty list, so readers need no null check when no allowed values apply.
    /// </summary>
    public IReadOnlyList<string> Allowed { get; init; } = [];
    public string? Message { get; init; }
    public required int Line { get; init; }
    public required int Column { get; init; }
    public required int EndLine { get; init; }
    public required int EndColumn { get; init; }
}
