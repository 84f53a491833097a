using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// The list a <see cref="HeaderChoice"/> opens: its options, the chosen one ticked, led by the
/// line that stands for none of them when <see cref="NoneLabel"/> is given.
/// </summary>
public sealed class HeaderChoicePopup : ComponentBase
{
    /// <summary>The key of the line that stands for none; no option's key is empty.</summary>
    private const string None = "";

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<HeaderChoiceOption> Options { get; set; }

    /// <summary>The key chosen, or null for none.</summary>
    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string?> SelectedChanged { get; set; }

    /// <summary>What choosing none is called; without it none cannot be chosen.</summary>
    [Parameter]
    public string? NoneLabel { get; set; }

    /// <summary>A note under the title, such as that the options may be incomplete.</summary>
    [Parameter]
    public string? Hint { get; set; }

    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    private IReadOnlyList<PopupCell> Cells
    {
        get
        {
            var cells = new List<PopupCell> { new PopupHeader { Text = Title, Hint = Hint } };
            if (NoneLabel is not null)
            {
                cells.Add(new PopupLine { Key = None, Label = NoneLabel, Checked = Selected is null });
                cells.Add(new PopupSeparator());
            }

            cells.AddRange(Options.Select(option => new PopupLine { Key = option.Key, Label = option.Label, Checked = option.Key == Selected }));
            return cells;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, nameof(Popup.Cells), Cells);
        builder.AddComponentParameter(2, nameof(Popup.Label), Title);
        builder.AddComponentParameter(3, nameof(Popup.Role), PopupRole.Listbox);
        builder.AddComponentParameter(4, nameof(Popup.Origin), Origin);
        builder.AddComponentParameter(5, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, ChooseAsync));
        builder.AddComponentParameter(6, nameof(Popup.OnClose), OnClose);
        builder.CloseComponent();
    }

    private Task ChooseAsync(string key) => SelectedChanged.InvokeAsync(key == None ? null : key);
}
