using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>Represents an item in an <see cref="EditorTabs"/>.</summary>
public sealed record EditorTabItem
{
    /// <summary>Gets or sets a value that uniquely identifies the editor tab.</summary>
    public required string Key { get; init; }
    
    /// <summary>Gets or sets the label displayed for this editor tab.</summary>
    public required string Label { get; init; }
    
    /// <summary>Gets or sets content rendered before the label.</summary>
    public RenderFragment? Before { get; init; }
    
    /// <summary>Gets or sets the tooltip associated with the editor tab.</summary>
    public string? Title { get; init; }

    /// <summary>Gets or sets controls displayed after the label.</summary>
    public string? Controls { get; init; }

    /// <summary>Gets or sets a value indicating whether the editor tab is modified.</summary>
    public bool Modified { get; init; }

    /// <inheritdoc />
    public override string ToString() => $$"""
        EditorTabItem { Key = {{Key}}, Label = {{Label}}, Before = {{Before}}, Title = {{Title}}, Controls = {{Controls}}, Modified = {{Modified}} }
        """;
}
