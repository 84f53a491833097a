namespace Jalronor.Sdk.Ui.Components.Terminals;

/// <summary>
/// Represents terminal dimensions measured in character cells.
/// </summary>
public sealed record TerminalSize
{
    /// <summary>
    /// Gets or sets the number of terminal columns.
    /// </summary>
    public required int Columns { get; init; }

    /// <summary>
    /// Gets or sets the number of terminal rows.
    /// </summary>
    public required int Rows { get; init; }

    /// <inheritdoc />
    public override string ToString() => $$"""
        TerminalSize { Columns = {{Columns}}, Rows = {{Rows}} }
        """;
}
