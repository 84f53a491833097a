/*
 * Immutable marked span with a required start and length; IsCurrent defaults to false.
 */
namespace ZenvoMex.Ui.Components.Logs;

internal sealed record LogViewMark
{
    public required int Start { get; init; }
    public required int Length { get; init; }
    public bool IsCurrent { get; init; }
}
