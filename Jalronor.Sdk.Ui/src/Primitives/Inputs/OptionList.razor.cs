using System.Globalization;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// The floating list of a <see cref="Dropdown"/>.
/// </summary>
public sealed class OptionList : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The same module path the Dropdown imports.
    /// </summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Primitives/Inputs/Dropdown.razor.js";

    private const string Scope = "b-popup";

    private ElementReference _list;
    private IJSObjectReference _module;

    /// <summary>
    /// The <c>id</c> on the list — access only, ownership lives with the picker. Every option's own id
    /// follows from it, which is what the picker's <c>aria-activedescendant</c> points at.
    /// </summary>
    [Parameter, EditorRequired] public required string Id { get; set; }

    /// <summary>
    /// The field's name, forwarded to the list as its <c>aria-label</c> — access only, the label lives
    /// with the picker.
    /// </summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The rows to offer, in display order.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<DropdownOption> Options { get; set; }

    /// <summary>
    /// The value the picker chose — the row marked <c>aria-selected</c>, the same that names the trigger.
    /// </summary>
    [Parameter] public string Value { get; set; }

    /// <summary>
    /// Which row is keyboard-active — an <em>index</em>, not a value. It takes <c>popup-line-highlighted</c>.
    /// </summary>
    [Parameter] public int Active { get; set; } = -1;

    /// <summary>
    /// The anchor the list places itself beside.
    /// </summary>
    [Parameter] public ElementReference Anchor { get; set; }

    /// <summary>Whether the list offers its corner grip to resize its height.</summary>
    [Parameter] public bool Resizable { get; set; }

    /// <summary>
    /// Called with an option once it is picked; a disabled row never reaches here.
    /// </summary>
    [Parameter] public EventCallback<DropdownOption> OnChoose { get; set; }

    /// <summary>Called with an option's index when the pointer comes over it, for the list to follow.</summary>
    [Parameter] public EventCallback<int> OnActivate { get; set; }

    /// <summary>Called when the pointer presses outside the list.</summary>
    [Parameter] public EventCallback OnDismiss { get; set; }

    [Inject] private IJSRuntime Script { get; set; }

    [Inject] private IStringLocalizer<Popup> Text { get; set; }

    /// <summary>The <c>id</c> of the option at <paramref name="index"/>, under the list that holds it.</summary>
    internal static string OptionId(string listId, int index) => string.Create(
        CultureInfo.InvariantCulture,
        $"{listId}-{index}");

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                // The placement is undone before the module goes; a disconnected circuit makes
                // both calls fail and is ignored.
                await _module.InvokeVoidAsync("unplace", _list);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);
            // Placement runs once, on the first render, beside the anchor handed in at that time.
            await _module.InvokeVoidAsync("place", Anchor, _list);
        }
    }

    private string States(DropdownOption option, int index) => string.Join(' ', new[]
    {
        "popup-line",
        index == Active ? "popup-line-highlighted" : null,
        option.Disabled ? "popup-line-unavailable" : null,
    }.OfType<string>());

    /// <summary>
    /// Pointer moves over a disabled row, or over the row already active, report nothing, which
    /// avoids a re-render on every mouse move.
    /// </summary>
    private Task ActivateAsync(int index)
    {
        if (!Options[index].Disabled && index != Active)
        {
            return OnActivate.InvokeAsync(index);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Clicks on disabled rows are dropped here, so OnChoose only sees pickable options.
    /// </summary>
    private Task ChooseAsync(DropdownOption option)
    {
        if (!option.Disabled)
        {
            return OnChoose.InvokeAsync(option);
        }

        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "option-list-backdrop");
        // Backdrop under the list: a press on it dismisses, and its default is prevented so focus
        // does not leave the picker.
        builder.AddAttribute(2, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnDismiss));
        builder.AddEventPreventDefaultAttribute(3, "onmousedown", true);
        builder.AddAttribute(4, Scope);
        builder.CloseElement();

        builder.AddMarkupContent(5, "\n");

        builder.OpenElement(6, "ul");
        builder.AddAttribute(7, "id", Id);
        builder.AddAttribute(8, "class", "popup option-list");
        builder.AddAttribute(9, "role", "listbox");
        builder.AddAttribute(10, "aria-label", Label);
        builder.AddAttribute(11, Scope);
        builder.AddElementReferenceCapture(12, reference => _list = reference);

        for (var index = 0; index < Options.Count; index++)
        {
            // Copied per iteration so each row's handler captures its own index.
            var at = index;
            var option = Options[at];

            builder.OpenElement(13, "li");
            builder.AddAttribute(14, "id", OptionId(Id, at));
            builder.AddAttribute(15, "class", States(option, at));
            builder.AddAttribute(16, "role", "option");
            builder.AddAttribute(17, "aria-selected", option.Value == Value ? "true" : "false");
            builder.AddAttribute(18, "aria-disabled", option.Disabled ? "true" : null);
            builder.AddAttribute(19, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivateAsync(at)));
            // Prevents a press on a row from taking focus from the box before the click is
            // handled.
            builder.AddEventPreventDefaultAttribute(20, "onmousedown", true);
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(option)));
            builder.AddAttribute(22, Scope);
            // Rows are keyed by value, so option values should be unique within the list.
            builder.SetKey(option.Value);

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "popup-line-face");
            builder.AddAttribute(25, Scope);

            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "popup-line-label");
            builder.AddAttribute(28, Scope);
            builder.AddContent(29, option.Label);
            builder.CloseElement();

            if (option.Hint is string hint)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "popup-line-hint");
                builder.AddAttribute(32, Scope);
                builder.AddContent(33, hint);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // The grip is a presentational row, so it takes no option index and is not offered as an
        // option.
        if (Resizable)
        {
            builder.OpenElement(34, "li");
            builder.AddAttribute(35, "class", "option-list-grip");
            builder.AddAttribute(36, "role", "presentation");
            builder.AddEventPreventDefaultAttribute(37, "onmousedown", true);
            builder.AddAttribute(38, Scope);

            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "popup-grip");
            builder.AddAttribute(41, "role", "separator");
            builder.AddAttribute(42, "aria-controls", Id);
            builder.AddAttribute(43, "aria-label", Text["Popup_Resize"].Value);
            builder.AddAttribute(44, Scope);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
