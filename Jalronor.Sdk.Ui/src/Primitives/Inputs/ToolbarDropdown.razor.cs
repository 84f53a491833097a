using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>A drop-down box that sits in a tool bar: the criterion's label over the chosen option, and a list of options that opens on it.</summary>
public sealed partial class ToolbarDropdown : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Fallback for ListId when no Id is given, so each box's list id stays unique on the page.
    /// </summary>
    private readonly string _ownId = $"toolbar-dropdown-{System.Guid.NewGuid():N}";

    private ElementReference _button;
    private IJSObjectReference? _module;
    /// <summary>
    /// Index into Options of the highlighted option; -1 means none, and then Enter and Space do
    /// nothing and no active descendant is announced.
    /// </summary>
    private int _active = -1;
    private bool _open;
    private bool _giveFocusBack;

    /// <summary>The button's text — the criterion, which is what the box is for: without it the bar has no way to say what "everything" refers to.</summary>
    [Parameter, EditorRequired] public required string? Label { get; set; }

    /// <summary>What can be chosen.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<DropdownOption> Options { get; set; }

    /// <summary>The chosen option's <c>Value</c>. Two-way bindable.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Called with the <c>Value</c> of the option that is chosen.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>The button's <c>Id</c>. Given in order to tie a <c>&lt;label for&gt;</c> to it, the way <c>TextField</c> does.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>It can't be toggled, and won't open with a click either.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>The open list of options can be resized.</summary>
    [Parameter] public bool Resizable { get; set; }

    /// <summary>The script runtime, for the module the button is kept and released by.</summary>
    [Inject] private IJSRuntime Script { get; set; } = default!;

    private string ListId => (Id ?? _ownId) + "-list";

    /// <summary>
    /// The first option whose Value matches; null when none does, and the button then shows the
    /// label with an empty choice.
    /// </summary>
    private DropdownOption? Chosen => Options.FirstOrDefault(option => option.Value == Value);

    public async ValueTask DisposeAsync()
    {
        if (_module is null) return;

        // THE CIRCUIT ALREADY LEFT: an import resolved once the page was gone rejects, and so do these — there is nothing to undo and nowhere to say so.
        try
        {
            // The button is released before the module is disposed, since the release call needs
            // the module still alive.
            await _module.InvokeVoidAsync("release", _button);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
    }

    protected override void OnParametersSet()
    {
        // A box disabled while open must not be left open.
        if (Disabled) _open = false;

        // The list got shorter: the active mark would point past its end.
        if (_active >= Options.Count) _active = OptionSteps.Opening(Options, Value);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported once, and the button handed to it as soon as it exists.
        if (firstRender)
        {
            // The import is awaited before "keep", so the script has the button from the first
            // render on; DisposeAsync skips release when this never ran.
            _module = await Script.InvokeAsync<IJSObjectReference>("import", OptionList.TheModule);
            await _module.InvokeVoidAsync("keep", _button);
        }

        // The focus goes back to the button only once the close has rendered.
        if (_giveFocusBack)
        {
            _giveFocusBack = false;
            // Clearing the flag before awaiting means a render that happens during the focus call
            // does not move the focus again.
            await _button.FocusAsync();
        }
    }

    private void Toggle()
    {
        // Closing by click leaves the focus where the click put it, on the button.
        if (_open) Close(giveFocusBack: false);
        else Open();
    }

    private void Open()
    {
        // Guards both the click and the arrow keys, so a disabled box never opens.
        if (Disabled) return;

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
        // Closed, only the arrows open the list.
        if (!_open)
        {
            if (key.Key is "ArrowDown" or "ArrowUp") Open();
            return Task.CompletedTask;
        }

        switch (key.Key)
        {
            case "ArrowDown":
                _active = OptionSteps.Step(Options, _active, 1);
                break;
            case "ArrowUp":
                _active = OptionSteps.Step(Options, _active, -1);
                break;
            // Enter or Space with nothing highlighted falls through without closing the list.
            case "Enter" or " " when _active >= 0:
                return ChooseAsync(Options[_active]);
            case "Escape":
                Close(giveFocusBack: true);
                break;
            case "Tab":
                // Tab closes without taking the focus back, so it moves on to the next control as
                // the browser intends.
                Close(giveFocusBack: false);
                break;
        }

        return Task.CompletedTask;
    }

    private Task ChooseAsync(DropdownOption option)
    {
        // Closed before the value is reported, so the list is already gone whatever the parent
        // re-renders with, and the focus returns to the button.
        Close(giveFocusBack: true);
        return ValueChanged.InvokeAsync(option.Value);
    }
}
