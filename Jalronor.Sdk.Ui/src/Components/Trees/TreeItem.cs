using System;
using System.Collections.Generic;

namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>Represents an item in a <see cref="Tree"/>.</summary>
public sealed record TreeItem
{
    /// <summary>Gets or sets a value that uniquely identifies the item.</summary>
    public required string Key { get; init; }
    
    /// <summary>Gets or sets the label displayed for this item.</summary>
    public required string Label { get; init; }

    /// <summary>
    /// Gets the character position range to highlight within
    /// <see cref="Label"/>.
    /// </summary>
    public Range? Highlight { get; init; }
    
    /// <summary>Gets or sets the icon identifier to render before the label.</summary>
    public string? Icon { get; init; }
    
    /// <summary>Gets or sets an optional hint rendered after the label.</summary>
    public string? Hint { get; init; }

    /// <summary>
    /// Gets the tooltip text displayed by the <c>title</c> attribute.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>Gets child items rendered under this item.</summary>
    public IReadOnlyList<TreeItem>? Children { get; init; }
    
    /// <summary>Gets a value indicating whether child items are still loading.</summary>
    public bool Loading { get; init; }

    /// <summary>Gets a value indicating whether this item is an empty placeholder.</summary>
    public bool Placeholder { get; init; }

    /// <summary>Gets a value indicating whether this item follows a separator.</summary>
    public bool SeparatorBefore { get; init; }

    /// <summary>
    /// Gets the value rendered to the right of the label as a percent bar.
    /// </summary>
    public double? Share { get; init; }

    /// <summary>Gets a value indicating whether the item is drawn dimmed, as one that holds nothing.</summary>
    public bool Muted { get; init; }

    /// <summary>Gets attributes written onto the hint's element, for the things it counts.</summary>
    public IReadOnlyDictionary<string, object?>? HintAttributes { get; init; }

    /// <inheritdoc />
    public override string ToString()
            => $$"""
        TreeItem { Key = {{Key}}, Label = {{Label}}, Highlight = {{Highlight}}, Icon = {{Icon}}, Hint = {{Hint}}, Title = {{Title}}, Children = {{Children}}, Loading = {{Loading}}, Placeholder = {{Placeholder}}, SeparatorBefore = {{SeparatorBefore}}, Share = {{Share}} }
        """;
}
