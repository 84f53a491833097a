using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// A toolbar button that says what is chosen and opens the menu to choose another from, the way
/// a toolbar says which of several views it shows.
/// </summary>
public sealed class ToolbarMenu : ComponentBase
{
    private static int _menus;

    private readonly string _id = FormattableString.Invariant($"toolbar-menu-{Interlocked.Increment(ref _menus)}");
    private bool _open;

    /// <summary>What is chosen from, the menu's accessible name and the button's tooltip.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>What is chosen now, written on the button.</summary>
    [Parameter]
    public string? Text { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<PopupCell> Cells { get; set; }

    /// <summary>The key of the line chosen.</summary>
    [Parameter]
    public EventCallback<string> OnChoose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ToolbarButton>(0);
        builder.AddComponentParameter(1, "id", _id);
        builder.AddComponentParameter(2, nameof(ToolbarButton.Label), Text ?? Label);
        builder.AddComponentParameter(3, nameof(ToolbarButton.ShowsLabel), true);
        builder.AddComponentParameter(4, nameof(ToolbarButton.Dropdown), true);
        builder.AddComponentParameter(5, nameof(ToolbarButton.Expanded), _open);
        builder.AddComponentParameter(6, "aria-label", Text is null ? Label : $"{Label}: {Text}");
        builder.AddComponentParameter(7, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, () => _open = !_open));
        builder.CloseComponent();

        if (_open)
        {
            builder.OpenComponent<Popup>(8);
            builder.AddComponentParameter(9, nameof(Popup.Cells), Cells);
            builder.AddComponentParameter(10, nameof(Popup.Label), Label);
            builder.AddComponentParameter(11, nameof(Popup.Origin), PopupOrigin.Beside(_id));
            builder.AddComponentParameter(12, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, key => OnChoose.InvokeAsync(key)));
            builder.AddComponentParameter(13, nameof(Popup.OnClose), EventCallback.Factory.Create(this, () => _open = false));
            builder.CloseComponent();
        }
    }
}
