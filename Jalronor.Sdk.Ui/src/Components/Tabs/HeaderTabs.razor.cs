/*
 * Renders a row of tabs and handles clicks, the arrow keys, Home, End and Enter on them. The
 * parent owns the selection: Selected arrives as a parameter, and a click or key only raises
 * SelectedChanged. Keyboard focus is tracked apart from selection in _focused, and Reachable
 * decides which single tab has tabindex 0. A JS module is imported once, on demand. It registers
 * the list element after the first render, moves browser focus, and releases the list on dispose.
 * A keyboard move stores its target in _toFocus, and OnAfterRenderAsync applies focus once the new
 * tabindex values have been rendered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>Activates exactly one of its <see cref="Tabs" /> at a time.</summary>
public sealed partial class HeaderTabs : ComponentBase, IAsyncDisposable
{
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Tabs/HeaderTabs.razor.js";

    /// <summary>
    /// This counter is shared by every instance, and Interlocked keeps it distinct under concurrent
    /// construction, so the first instance gets "header-tabs-1", the second "header-tabs-2", and so
    /// on.
    /// </summary>
    private static int _rows;

    private readonly string _generated =
        string.Create(CultureInfo.InvariantCulture, $"header-tabs-{Interlocked.Increment(ref _rows)}");

    private ElementReference _list;
    private Task<IJSObjectReference>? _importing;
    private IJSObjectReference? _module;
    private string? _focused;
    private string? _chosen;
    private string? _toFocus;

    [Parameter]
    public string? Id { get; set; }

    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<HeaderTabItem> Tabs { get; set; }

    [Parameter]
    public string? Selected { get; set; }

    [Parameter]
    public EventCallback<string> SelectedChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnClose { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    [Inject]
    private IStringLocalizer<HeaderTabs> Text { get; set; } = null!;

    private string TheId =>
        string.IsNullOrEmpty(Id) ? _generated : Id;

    /// <summary>
    /// Falls back from the focused tab, to the selected tab, to the first tab, and gives null when
    /// Tabs is empty; for example, with tabs a, b, c, Selected "b" and a focused key "z" that was
    /// removed, it gives "b".
    /// </summary>
    private string? Reachable =>
        Tabs.Any(tab => tab.Key == _focused)
            ? _focused
            : Tabs.Any(tab => tab.Key == Selected)
                ? Selected
                : Tabs.Count > 0
                    ? Tabs[0].Key
                    : null;

    protected override void OnParametersSet()
    {
        // It compares against _chosen and not against every render's parameters, so re-rendering
        // with an unchanged Selected keeps the user's focus position, while a real selection
        // change makes Reachable follow the new selection.
        if (Selected != _chosen)
        {
            _chosen = Selected;
            _focused = null;
        }
    }

    public Task FocusAsync(string key)
    {
        // This drops any focus still pending from a key press, so a later render cannot pull focus
        // back to an older tab.
        _toFocus = null;
        return FocusOnAsync(key);
    }

    private async Task FocusOnAsync(string key)
    {
        // Keys that are not in Tabs are ignored without an error.
        if (Tabs.All(tab => tab.Key != key))
        {
            return;
        }

        if (_focused != key)
        {
            _focused = key;
            // A re-render moves tabindex 0 to the newly focused tab before focus is set in the
            // browser.
            StateHasChanged();
        }

        await (await ModuleAsync()).InvokeVoidAsync("focus", _list, IdOf(key));
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("release", _list);
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit was already gone, so there is nothing left to release.
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // _list refers to a rendered element only after the first render, so the list is
            // registered here and not earlier.
            await (await ModuleAsync()).InvokeVoidAsync("keep", _list);
        }

        if (_toFocus is { } key)
        {
            _toFocus = null;
            await FocusOnAsync(key);
        }
    }

    private async Task<IJSObjectReference> ModuleAsync()
    {
        // The ??= assignment shares one import task among concurrent callers, so the module is
        // imported only once.
        var importing = _importing ??= Script.InvokeAsync<IJSObjectReference>("import", TheModule).AsTask();

        try
        {
            return _module = await importing;
        }
        catch when (_importing == importing)
        {
            // Only a caller whose failed task is still the current one clears it, so the next call
            // retries the import without discarding a newer attempt.
            _importing = null;
            throw;
        }
    }

    /// <summary>
    /// Prefixing with TheId keeps element ids apart when two instances use the same tab keys.
    /// </summary>
    private string IdOf(string key) =>
        TheId + "-" + ElementName.Of(key);

    private string NameOf(string key) =>
        IdOf(key) + "-name";

    private void ForgetTheFocus() =>
        _focused = null;

    private Task SelectAsync(string key)
    {
        // The clicked or chosen tab becomes reachable at once, even if the parent never updates
        // Selected.
        _focused = key;

        // Nothing is raised when the key is already the selected tab.
        return key == Selected ? Task.CompletedTask : SelectedChanged.InvokeAsync(key);
    }

    /// <summary>
    /// Moves the selection with the arrow keys, <kbd>Home</kbd> and <kbd>End</kbd>, and selects the pressed tab with
    /// <kbd>Enter</kbd>; presses with modifiers held and any other key are ignored.
    /// </summary>
    private async Task PressAsync(HeaderTabItem tab, KeyboardEventArgs pressed)
    {
        if (pressed.AltKey || pressed.CtrlKey || pressed.MetaKey)
        {
            return;
        }

        // This gives -1 when the tab is no longer in Tabs, and the check below then ignores the
        // press. With three tabs at position 0, ArrowLeft gives (0 - 1 + 3) % 3 = 2, which wraps
        // to the last tab.
        var position = Tabs.ToList().FindIndex(each => each.Key == tab.Key);
        var count = Tabs.Count;
        var next = pressed.Key switch
        {
            "Enter" => position,
            "ArrowRight" => (position + 1) % count,
            "ArrowLeft" => (position - 1 + count) % count,
            "Home" => 0,
            "End" => count - 1,
            _ => (int?)null
        };

        if (position < 0 || next is not { } index)
        {
            return;
        }

        var key = Tabs[index].Key;
        // Enter leaves focus where it is, while moves are focused after the render that makes the
        // target reachable.
        if (pressed.Key is not "Enter")
        {
            _toFocus = key;
        }

        await SelectAsync(key);
    }

    private RenderFragment HeaderTab(HeaderTabItem tab, string? describedBy) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", IdOf(tab.Key));
        builder.AddAttribute(2, "class",
            tab.Key == Selected ? "header-tab header-tab-selected" : "header-tab");
        builder.AddAttribute(3, "role", "tab");
        // Only one tab has tabindex 0, so the Tab key enters the list at a single tab, and the
        // arrow keys move within it.
        builder.AddAttribute(4, "tabindex", tab.Key == Reachable ? "0" : "-1");
        builder.AddAttribute(5, "aria-selected", tab.Key == Selected ? "true" : "false");
        builder.AddAttribute(6, "aria-controls", tab.Controls);
        builder.AddAttribute(7, "aria-labelledby", NameOf(tab.Key));
        builder.AddAttribute(8, "aria-describedby", describedBy);
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, () => SelectAsync(tab.Key)));
        // This records focus from clicks or tabbing so that Reachable follows where the user
        // actually is.
        builder.AddAttribute(10, "onfocus", EventCallback.Factory.Create(this, () => _focused = tab.Key));
        builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this,
            pressed => PressAsync(tab, pressed)));
        // Keying by tab key keeps each element matched to its tab when tabs are reordered, added
        // or removed.
        builder.SetKey(tab.Key);
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "id", NameOf(tab.Key));
        builder.AddAttribute(14, "class", "header-tab-name");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "header-tab-label");
        builder.AddContent(17, tab.Label);
        builder.CloseElement();
        // The marker sits inside the name span that aria-labelledby points to, so its localized
        // label becomes part of the tab's accessible name.
        if (tab.Invalid)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "header-tab-error");
            builder.AddAttribute(20, "role", "img");
            builder.AddAttribute(21, "aria-label", Text["HeaderTabs_Invalid"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        // A close button is rendered only when a handler is bound, and it reports this tab's key.
        if (OnClose.HasDelegate)
        {
            builder.OpenComponent<TabClose>(22);
            builder.AddComponentParameter(23, "Label", (string)Text["HeaderTabs_Close"]);
            builder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(tab.Key)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    };
}
