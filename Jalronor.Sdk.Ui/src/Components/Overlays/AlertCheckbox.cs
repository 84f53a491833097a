using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// Equal when label, state and callback match; CheckedChanged must be set when created, Label may
/// stay null.
/// </summary>
public sealed record AlertCheckbox
{
    /// <summary>
    /// Gets the label of the checkbox.
    /// </summary>
    public string? Label { get; init; }

    /// <summary>
    /// Gets the checked state of the checkbox.
    /// </summary>
    public bool Checked { get; init; }

    /// <summary>
    /// Gets the callback that fires off when the checked state is changed.
    /// </summary>
    public required EventCallback<bool> CheckedChanged { get; init; }
};
