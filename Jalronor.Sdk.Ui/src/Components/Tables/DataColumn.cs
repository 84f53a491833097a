/*
 * Describes one table column: a required label, a numeric flag and an optional width.
 */
namespace Jalronor.Sdk.Ui.Components.Tables;

public record DataColumn
{
    public required string Label { get; init; }
    public bool Numeric { get; init; }
    public string?         Width   { get; init; }
}
