/*
 * Renders a combobox picker: a focusable box showing the chosen option's label, an error tooltip
 * when invalid, a hint, and an OptionList while open. The open flag and the active row index are
 * its only internal UI state. Opening seeds the active row through OptionSteps.Opening, arrow keys
 * move it through OptionSteps.Step, and hovering moves it through the list's OnActivate callback.
 * Choosing closes the list and raises ValueChanged without assigning Value, so the shown choice
 * changes only when the parent passes the new value back in. After each render it loads the script
 * module once, updates the validation tooltip and, when asked, puts focus back on the box.
 */
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// A picker that shows a list of <see cref="Options"/> and lets the visitor choose one of them.
/// </summary>
public sealed class Dropdown : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Written as a bare attribute onto each element this component renders, so its scoped styles
    /// match them.
    /// </summary>
    private const string Scope = "b-cjh6e9vojg";

    /// <summary>
    /// Fallback id for each instance, used when no Id is given; the "N" format gives 32 hex digits
    /// with no hyphens.
    /// </summary>
    private readonly string _ownId = $"dropdown-{Guid.NewGuid():N}";

    private ElementReference _box;
    private ElementReference _frame;
    private ElementReference _tooltip;
    private ValidationTooltip _validation;
    private IJSObjectReference _module;
    /// <summary>
    /// The list, error and hint ids all derive from this one, so with Id "size" they are
    /// "size-list", "size-error" and "size-hint".
    /// </summary>
    private string BoxId => Id ?? _ownId;
    private string ListId => BoxId + "-list";
    private string ErrorId => BoxId + "-error";
    private string HintId => BoxId + "-hint";

    /// <summary>
    /// Created on first use only, so a field that is never invalid never builds a tooltip helper.
    /// </summary>
    private ValidationTooltip Validation => _validation ??= new(Script);

    [Inject] private IJSRuntime Script { get; set; }

    private bool IsInvalid => !string.IsNullOrEmpty(Error);
    /// <summary>
    /// The first option whose value equals Value, or null when none does, in which case the box
    /// text renders empty.
    /// </summary>
    private DropdownOption Chosen => Options.FirstOrDefault(option => option.Value == Value);
    /// <summary>
    /// Joins whichever ids apply, for example "size-error size-hint" when invalid with a hint; an
    /// empty join becomes null so the attribute is left off.
    /// </summary>
    private string DescribedBy => string.Join(' ', new[] { IsInvalid ? ErrorId : null, Hint is null ? null : HintId }.OfType<string>()) is { Length: > 0 } ids ? ids : null;

    private string States => string.Join(' ', new[]
    {
        _open ? "dropdown-open" : null,
        IsInvalid ? "dropdown-invalid" : null,
        Disabled ? "dropdown-disabled" : null,
        Cell ? "dropdown-cell" : null,
        Suggested ? "dropdown-suggested" : null,
    }.OfType<string>());

    /// <summary>The options themselves.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<DropdownOption> Options { get; set; }

    /// <summary>Attributes written onto the root element, such as a <c>data-field</c> a test finds it by.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>The value of the chosen option, or <see langword="null"/> when nothing is chosen.</summary>
    [Parameter] public string Value { get; set; }

    /// <summary>Called with the chosen option's value.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// The field's name, lifted into the accessibility tree as an <c>aria-label</c> on the control.
    /// </summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>Stable identifier.</summary>
    [Parameter] public string Id { get; set; }

    /// <summary>Helper text.</summary>
    [Parameter] public string Hint { get; set; }

    /// <summary>The reason the value is wrong, speaking for itself. Non-empty means invalid.</summary>
    [Parameter] public string Error { get; set; }

    /// <summary>Cannot be opened nor chosen.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Fits a cell edit — a sheet, a grid.
    /// </summary>
    [Parameter] public bool Cell { get; set; }

    [Parameter] public bool Suggested { get; set; }

    /// <summary>Whether the open list offers its corner grip to resize its height.</summary>
    [Parameter] public bool Resizable { get; set; }

    /// <summary>
    /// Index into Options of the keyboard-active row; -1 means no row is active, as when every
    /// option is disabled.
    /// </summary>
    private int _active = -1;

    private bool _open;
    /// <summary>
    /// Set by Close and consumed once in OnAfterRenderAsync, because the box can only take focus
    /// after the render that closes the list.
    /// </summary>
    private bool _giveFocusBack;

    /// <summary>Moves the focus to the picker.</summary>
    public ValueTask FocusAsync() => _box.FocusAsync();

    public async ValueTask DisposeAsync()
    {
        // The validation helper goes first; the script module is then released and disposed,
        // ignoring a lost connection.
        if (_validation is not null)
        {
            await _validation.DisposeAsync();
        }

        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("release", _box);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
    }

    protected override void OnParametersSet()
    {
        // Disabling the picker while it is open closes the list on the same render.
        if (Disabled)
        {
            _open = false;
        }

        // If the options shrank under the active row, for example from 5 rows to 3 with row 4
        // active, the row is re-seeded from Value.
        if (_active >= Options.Count)
        {
            _active = OptionSteps.Opening(Options, Value);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The module is imported once and told to keep the box; DisposeAsync calls release
            // with the same box.
            _module = await Script.InvokeAsync<IJSObjectReference>("import", OptionList.TheModule);
            await _module.InvokeVoidAsync("keep", _box);
        }

        // Runs while invalid and, once the helper exists, also after the error clears, so the
        // tooltip can follow the change back.
        if (IsInvalid || _validation is not null)
        {
            await Validation.FollowAsync(IsInvalid, _frame, _tooltip, Cell);
        }

        if (_giveFocusBack)
        {
            // Cleared before awaiting, so a render that happens during the focus call does not
            // focus again.
            _giveFocusBack = false;
            await _box.FocusAsync();
        }
    }

    private void Toggle()
    {
        if (_open)
        {
            // Closing by click leaves focus where the click put it.
            Close(giveFocusBack: false);
        }
        else
        {
            Open();
        }
    }

    private void Open()
    {
        if (Disabled)
        {
            return;
        }

        // Re-seeded on every open, so the active row starts at the chosen option rather than where
        // it was left.
        _active = OptionSteps.Opening(Options, Value);
        _open = true;
    }

    private void Close(bool giveFocusBack)
    {
        _open = false;
        _giveFocusBack = giveFocusBack;
    }

    private void Activate(int index) => _active = index;

    private Task PressAsync(KeyboardEventArgs key)
    {
        if (!_open)
        {
            // While closed, only the arrows, space and Enter open the list; Escape and Tab do
            // nothing here.
            if (key.Key is "ArrowDown" or "ArrowUp" or " " or "Enter")
            {
                Open();
            }

            return Task.CompletedTask;
        }

        switch (key.Key)
        {
            // At either end Step returns the current index, so ArrowDown on the last enabled row
            // stays there.
            case "ArrowDown": _active = OptionSteps.Step(Options, _active, +1); break;
            case "ArrowUp": _active = OptionSteps.Step(Options, _active, -1); break;

            // With no active row, as when all options are disabled, Enter and space match no case
            // and do nothing.
            case "Enter" when _active >= 0:
            case " " when _active >= 0:
                return ChooseAsync(Options[_active]);

            case "Escape":
                // Escape returns focus to the box; Tab does not, so the browser's own focus move
                // goes ahead.
                Close(giveFocusBack: true);
                break;

            case "Tab":
                Close(giveFocusBack: false);
                break;
        }

        return Task.CompletedTask;
    }

    private Task ChooseAsync(DropdownOption option)
    {
        // Closes before raising the change, and asks for focus back on the box after the list is
        // removed.
        Close(giveFocusBack: true);
        return ValueChanged.InvokeAsync(option.Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Attributes added later override same-named ones, so the class below wins over any class
        // in AdditionalAttributes.
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(1, "class", "dropdown " + States);
        // Only while open, keydown is kept from bubbling, so keys the list handles do not reach
        // enclosing handlers.
        builder.AddEventStopPropagationAttribute(2, "onkeydown", _open);
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dropdown-frame");
        builder.AddAttribute(6, Scope);
        builder.AddElementReferenceCapture(7, reference => _frame = reference);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", BoxId);
        builder.AddAttribute(10, "class", "dropdown-box");
        builder.AddAttribute(11, "role", "combobox");
        // A disabled box leaves the tab order; a click still reaches Toggle, but Open returns at
        // once.
        builder.AddAttribute(12, "tabindex", Disabled ? "-1" : "0");
        builder.AddAttribute(13, "aria-label", Label);
        builder.AddAttribute(14, "aria-haspopup", "listbox");
        builder.AddAttribute(15, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(16, "aria-controls", _open ? ListId : null);
        // Points at the matching li id built the same way by OptionList, for example "size-list-2"
        // for row 2.
        builder.AddAttribute(17, "aria-activedescendant", _open && _active >= 0 ? OptionList.OptionId(ListId, _active) : null);
        builder.AddAttribute(18, "aria-invalid", IsInvalid ? "true" : null);
        builder.AddAttribute(19, "aria-describedby", DescribedBy);
        builder.AddAttribute(20, "aria-disabled", Disabled ? "true" : null);
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        builder.AddAttribute(23, Scope);
        builder.AddElementReferenceCapture(24, reference => _box = reference);

        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "dropdown-text");
        builder.AddAttribute(27, Scope);
        builder.AddContent(28, Chosen?.Label);
        builder.CloseElement();

        builder.AddMarkupContent(29, "\n");

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "dropdown-arrow");
        builder.AddAttribute(32, Scope);
        builder.OpenComponent<Icon>(33);
        builder.AddComponentParameter(34, "Name", "general/chevronDown");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The span is rendered only while invalid; its captured reference is what the validation
        // helper positions.
        if (IsInvalid)
        {
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "id", ErrorId);
            builder.AddAttribute(37, "class", "dropdown-validation");
            builder.AddAttribute(38, "role", "tooltip");
            builder.AddAttribute(39, Scope);
            builder.AddElementReferenceCapture(40, reference => _tooltip = reference);
            builder.AddContent(41, Error);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The list exists only while open, so closing disposes it and runs its own script cleanup.
        if (_open)
        {
            builder.OpenComponent<OptionList>(42);
            builder.AddComponentParameter(43, nameof(OptionList.Id), ListId);
            builder.AddComponentParameter(44, nameof(OptionList.Label), Label);
            builder.AddComponentParameter(45, nameof(OptionList.Options), Options);
            builder.AddComponentParameter(46, nameof(OptionList.Value), Value);
            builder.AddComponentParameter(47, nameof(OptionList.Active), _active);
            builder.AddComponentParameter(48, nameof(OptionList.Resizable), Resizable);
            builder.AddComponentParameter(49, nameof(OptionList.Anchor), _box);
            builder.AddComponentParameter(50, nameof(OptionList.OnChoose), EventCallback.Factory.Create<DropdownOption>(this, ChooseAsync));
            builder.AddComponentParameter(51, nameof(OptionList.OnActivate), EventCallback.Factory.Create<int>(this, Activate));
            // A press outside the list closes it without moving focus back to the box.
            builder.AddComponentParameter(52, nameof(OptionList.OnDismiss), EventCallback.Factory.Create(this, () => Close(giveFocusBack: false)));
            builder.CloseComponent();
        }

        if (Hint is not null)
        {
            // The hint gets the id that DescribedBy already points at.
            builder.OpenComponent<global::Jalronor.Sdk.Ui.Primitives.Feedback.Hint>(53);
            builder.AddComponentParameter(54, "Text", Hint);
            builder.AddComponentParameter(55, "id", HintId);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
