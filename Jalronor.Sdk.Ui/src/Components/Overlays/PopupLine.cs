namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>A row of a <see cref="Popup"/> that chooses its key, or opens its submenu when it holds one.</summary>
public sealed record PopupLine : PopupCell
{
    /// <summary>What a choice of the row hands back.</summary>
    public required string Key { get; init; }

    public required string Label { get; init; }

    /// <summary>Name of the icon drawn before the label, if any.</summary>
    public string? Icon { get; init; }

    /// <summary>The row's check state; null for a row that cannot be checked.</summary>
    public bool? Checked { get; init; }

    /// <summary>A smaller text drawn beside the label.</summary>
    public string? Hint { get; init; }

    /// <summary>Why the row cannot be chosen, drawn beneath its label; null for a row that can.</summary>
    public string? Unavailable { get; init; }

    public KeyShortcut? Shortcut { get; init; }

    /// <summary>The submenu the row opens, or null for a row that chooses itself.</summary>
    public IReadOnlyList<PopupCell>? Children { get; init; }

    /// <summary>The action buttons at the row's end.</summary>
    public IReadOnlyList<PopupLineAction>? Actions { get; init; }

    /// <summary>The group of rows the caller checks one of; the popup draws it like any row.</summary>
    public string? Group { get; init; }
}
