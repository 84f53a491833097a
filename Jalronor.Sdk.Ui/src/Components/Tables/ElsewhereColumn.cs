namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>A column the table does not hold here, offered in its column menu with where it is shown.</summary>
public sealed record ElsewhereColumn
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    /// <summary>Where the column is shown, said as why it cannot be chosen here.</summary>
    public required string Where { get; init; }
}
