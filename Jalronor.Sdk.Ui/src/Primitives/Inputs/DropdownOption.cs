namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>One choice of a dropdown, combobox or option list.</summary>
public sealed record DropdownOption
{
    /// <summary>What choosing the option hands back.</summary>
    public required string Value { get; init; }

    public required string Label { get; init; }

    /// <summary>A smaller text drawn beside the label.</summary>
    public string? Hint { get; init; }

    /// <summary>Whether the option is shown but cannot be chosen.</summary>
    public bool Disabled { get; init; }
}
