/*
 * Immutable record pairing a table and column name with a width, compared by value.
 */
namespace Jalronor.Sdk.Ui.Primitives.Tables;

public sealed record ColumnWidth
{
    public required string Table { get; init; }
    public required string Column { get; init; }
    public required int Width { get; init; }
}
