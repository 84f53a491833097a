using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>A header dropdown that says which value is chosen and opens the list to choose another, such as a namespace.</summary>
public sealed class HeaderChoice : ComponentBase
{
    private static int _choices;

    private readonly string _id = FormattableString.Invariant($"header-choice-{Interlocked.Increment(ref _choices)}");
    private bool _open;

    /// <summary>What is chosen: the list's title and the button's name.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<HeaderChoiceOption> Options { get; set; }

    /// <summary>The key chosen, or null for none.</summary>
    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string?> SelectedChanged { get; set; }

    /// <summary>What choosing none is called, written on the button while none is chosen.</summary>
    [Parameter]
    public string? NoneLabel { get; set; }

    /// <summary>Whether the options may be incomplete; <see cref="PartialHint"/> then says so in the list.</summary>
    [Parameter]
    public bool Partial { get; set; }

    [Parameter]
    public string? PartialHint { get; set; }

    private string Shown => Selected is null
        ? NoneLabel ?? Title
        : Options.FirstOrDefault(option => option.Key == Selected)?.Label ?? Selected;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HeaderDropdown>(0);
        builder.AddComponentParameter(1, nameof(HeaderDropdown.Id), _id);
        builder.AddComponentParameter(2, nameof(HeaderDropdown.Label), Shown);
        builder.AddComponentParameter(3, nameof(HeaderDropdown.Expanded), _open);
        builder.AddComponentParameter(4, nameof(HeaderDropdown.OnClick), EventCallback.Factory.Create(this, () => _open = !_open));
        builder.CloseComponent();

        if (_open)
        {
            builder.OpenComponent<HeaderChoicePopup>(5);
            builder.AddComponentParameter(6, nameof(HeaderChoicePopup.Title), Title);
            builder.AddComponentParameter(7, nameof(HeaderChoicePopup.Options), Options);
            builder.AddComponentParameter(8, nameof(HeaderChoicePopup.Selected), Selected);
            builder.AddComponentParameter(9, nameof(HeaderChoicePopup.SelectedChanged), SelectedChanged);
            builder.AddComponentParameter(10, nameof(HeaderChoicePopup.NoneLabel), NoneLabel);
            builder.AddComponentParameter(11, nameof(HeaderChoicePopup.Hint), Partial ? PartialHint : null);
            builder.AddComponentParameter(12, nameof(HeaderChoicePopup.Origin), PopupOrigin.Beside(_id));
            builder.AddComponentParameter(13, nameof(HeaderChoicePopup.OnClose), EventCallback.Factory.Create(this, () => _open = false));
            builder.CloseComponent();
        }
    }
}
