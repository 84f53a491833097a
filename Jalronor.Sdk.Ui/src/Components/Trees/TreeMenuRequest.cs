using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>Describes a request to show the context menu for a tree item.</summary>
public sealed record TreeMenuRequest
{
    /// <summary>Gets or sets the menu key for the requested item.</summary>
    public required string Key { get; init; }

    /// <summary>Gets or sets the origin at which the menu should open.</summary>
    public required PopupOrigin Origin { get; init; }

    /// <inheritdoc />
    public override string ToString()
            => $$"""
        TreeMenuRequest { Key = {{Key}}, Origin = {{Origin}} }
        """;
}
