/*
 * Renders a row of editor tabs with roving keyboard focus and a context menu of close, split and
 * move commands, backed by a lazily imported JavaScript module. The parent supplies the tabs and
 * the selection, while `_focused` tracks which tab holds keyboard focus separately from
 * `Selected`, and `Reachable` picks the tab that can be reached by tabbing. A key press updates
 * `_focused` and queues `_toFocus`, which `OnAfterRenderAsync` then passes to the module's `focus`
 * function after the render. The module's `keep` is called on the first render and its `release`
 * on disposal. Menu lines carry string keys that `ChooseAsync` maps back to the matching
 * callbacks.
 */
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Web;
using global::Microsoft.Extensions.Localization;
using global::Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Tabs;

public sealed partial class EditorTabs : IAsyncDisposable
{
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Tabs/EditorTabs.razor.js";

    const string CloseLine = "close";
    const string CloseOthersLine = "close-others";
    const string CloseToTheRightLine = "close-to-the-right";
    const string SplitRightLine = "split-right";
    const string SplitDownLine = "split-down";
    const string MoveLine = "move";
    const string UnsplitLine = "unsplit";
    /// <summary>
    /// Static and shared by every instance, so each instance draws a distinct number; `Interlocked`
    /// keeps the numbers distinct when instances are built concurrently.
    /// </summary>
    static int _rows;

    /// <summary>
    /// The first instance gets "editor-tabs-1", the second "editor-tabs-2", and so on.
    /// </summary>
    readonly string _generated = "editor-tabs-" + Interlocked.Increment(ref _rows);
    ElementReference _list;
    Task<IJSObjectReference>? _importing;
    IJSObjectReference? _module;
    /// <summary>
    /// Key of the tab holding roving focus; null means focus falls back to `Selected`.
    /// </summary>
    string? _focused;
    /// <summary>
    /// Last `Selected` value seen, used to detect when the parent changes the selection.
    /// </summary>
    string? _chosen;
    /// <summary>
    /// Key queued by a key press, to be focused after the next render.
    /// </summary>
    string? _toFocus;
    Menu? _menu;
    [Parameter] public string? Id { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }
    [Parameter, EditorRequired] public required IReadOnlyList<EditorTabItem> Tabs { get; set; }
    [Parameter] public string? Selected { get; set; }
    [Parameter] public EventCallback<string> SelectedChanged { get; set; }
    [Parameter] public bool Focused { get; set; }
    [Parameter] public bool CanMove { get; set; }
    [Parameter] public bool CloseOnMiddleButton { get; set; }
    [Parameter] public EventCallback<string> OnClose { get; set; }
    [Parameter] public EventCallback<string> OnCloseOthers { get; set; }
    [Parameter] public EventCallback<string> OnCloseToTheRight { get; set; }
    [Parameter] public EventCallback<string> OnSplitRight { get; set; }
    [Parameter] public EventCallback<string> OnSplitDown { get; set; }
    [Parameter] public EventCallback<string> OnMoveToOtherGroup { get; set; }
    [Parameter] public EventCallback<string> OnUnsplit { get; set; }
    [Parameter] public EventCallback<string> OnSave { get; set; }
    [Inject] IJSRuntime Script { get; set; } = null!;
    [Inject] Keyboard Keys { get; set; } = null!;
    [Inject] IStringLocalizer<EditorTabs> Text { get; set; } = null!;

    string TheId => string.IsNullOrEmpty(Id) ? _generated : Id;
    /// <summary>
    /// Preference order: the focused tab if it is still present, then the selected tab if present,
    /// then the first tab, or null when there are no tabs. With tabs a, b, c, a stale `_focused` of
    /// "x" and `Selected` "b", the result is "b".
    /// </summary>
    string? Reachable => Tabs.Any(tab => tab.Key == _focused) ? _focused : Tabs.Any(tab => tab.Key == Selected) ? Selected : Tabs.Count > 0 ? Tabs[0].Key : null;

    protected override void OnParametersSet()
    {
        // A new selection from the parent drops the focus override, so `Reachable` follows the
        // selection.
        if (Selected != _chosen)
        {
            _chosen = Selected;
            _focused = null;
        }
    }

    public Task FocusAsync(string key)
    {
        // Clears any queued focus so that an earlier key press cannot move focus away after this
        // explicit request.
        _toFocus = null;
        return FocusOnAsync(key);
    }

    async Task FocusOnAsync(string key)
    {
        // Unknown keys are ignored without touching the DOM.
        if (Tabs.All(tab => tab.Key != key))
        {
            return;
        }

        if (_focused != key)
        {
            _focused = key;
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
        { }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await (await ModuleAsync()).InvokeVoidAsync("keep", _list, Keys.IsMac);
        }

        if (_toFocus is string key)
        {
            _toFocus = null;
            await FocusOnAsync(key);
        }
    }

    async Task<IJSObjectReference> ModuleAsync()
    {
        // Concurrent callers await the same import task, so the module is imported once.
        var importing = _importing ??= Script.InvokeAsync<IJSObjectReference>("import", TheModule).AsTask();

        try
        {
            return _module = await importing;
        }
        catch when (_importing == importing)
        {
            _importing = null;
            throw;
        }
    }

    string IdOf(string key) => TheId + "-" + ElementName.Of(key);
    string NameOf(string key) => IdOf(key) + "-name";
    void ForgetTheFocus() => _focused = null;

    /// <summary>
    /// Moves focus to the key and raises `SelectedChanged` only when the key differs from the
    /// current selection.
    /// </summary>
    Task SelectAsync(string key)
    {
        _focused = key;
        return key == Selected ? Task.CompletedTask : SelectedChanged.InvokeAsync(key);
    }

    async Task PressAsync(EditorTabItem tab, KeyboardEventArgs pressed)
    {
        if (OnSave.HasDelegate && Keys.Saves(pressed))
        {
            await OnSave.InvokeAsync(tab.Key);
            return;
        }

        // The close shortcut closes the `Selected` tab, not necessarily the tab that received the
        // key.
        if (Keys.ClosesTheTab(pressed))
        {
            if (OnClose.HasDelegate && Selected is string key)
            {
                await OnClose.InvokeAsync(key);
            }

            return;
        }

        if (Keys.OpensTheMenu(pressed))
        {
            OpenTheMenu(tab, PopupOrigin.Beside(IdOf(tab.Key)));
            return;
        }

        // Any other combination with a modifier is left alone.
        if (pressed.AltKey || pressed.CtrlKey || pressed.MetaKey)
        {
            return;
        }

        if (pressed.Key == "Enter")
        {
            await SelectAsync(tab.Key);
            return;
        }

        // Arrow keys wrap around: with 3 tabs, ArrowLeft on index 0 gives (0 - 1 + 3) % 3 = 2, and
        // ArrowRight on index 2 gives 0.
        var index = Tabs.ToList().FindIndex(each => each.Key == tab.Key);
        var count = Tabs.Count;
        var target = pressed.Key switch
        {
            "ArrowRight" => (index + 1) % count,
            "ArrowLeft" => (index - 1 + count) % count,
            "Home" => 0,
            "End" => count - 1,
            _ => (int?)null
        };
        // An index of -1 means the tab is no longer listed. The DOM focus is applied after the
        // render, through `_toFocus`.
        if (index >= 0 && target is int next)
        {
            _focused = Tabs[next].Key;
            _toFocus = _focused;
        }
    }

    Task ReleaseAsync(EditorTabItem tab, MouseEventArgs released)
        => CloseOnMiddleButton && released.Button == 1 && OnClose.HasDelegate ? OnClose.InvokeAsync(tab.Key) : Task.CompletedTask;

    void OpenTheMenu(EditorTabItem tab, PopupOrigin origin)
    {
        var cells = CellsOf(tab);
        // With no available commands, no menu is opened.
        _menu = cells.Count == 0 ? null : new Menu(tab.Key, tab.Label, origin, cells);
    }

    void CloseTheMenu() => _menu = null;

    /// <summary>
    /// Builds a close group and a split group, adding each line only when its callback is bound. A
    /// separator appears only when both groups are non-empty.
    /// </summary>
    List<PopupCell> CellsOf(EditorTabItem tab)
    {
        var close = new List<PopupCell>();
        if (OnClose.HasDelegate)
        {
            close.Add(new PopupLine { Key = CloseLine, Label = Text["EditorTabs_Close"], Shortcut = new KeyShortcut { Key = "W", Command = true } });
        }

        // "Close others" is offered only when at least one other tab exists.
        if (OnCloseOthers.HasDelegate && Tabs.Any(each => each.Key != tab.Key))
        {
            close.Add(new PopupLine { Key = CloseOthersLine, Label = Text["EditorTabs_CloseOthers"] });
        }

        if (OnCloseToTheRight.HasDelegate && HasTabsToTheRightOf(tab.Key))
        {
            close.Add(new PopupLine { Key = CloseToTheRightLine, Label = Text["EditorTabs_CloseToTheRight"] });
        }

        var splitting = new List<PopupCell>();
        if (OnSplitRight.HasDelegate)
        {
            splitting.Add(new PopupLine { Key = SplitRightLine, Label = Text["EditorTabs_SplitRight"], Icon = "general/previewVertically" });
        }

        if (OnSplitDown.HasDelegate)
        {
            splitting.Add(new PopupLine { Key = SplitDownLine, Label = Text["EditorTabs_SplitDown"], Icon = "general/previewHorizontally" });
        }

        if (CanMove && OnMoveToOtherGroup.HasDelegate)
        {
            splitting.Add(new PopupLine { Key = MoveLine, Label = Text["EditorTabs_MoveToOtherGroup"] });
        }

        if (CanMove && OnUnsplit.HasDelegate)
        {
            splitting.Add(new PopupLine { Key = UnsplitLine, Label = Text["EditorTabs_Unsplit"] });
        }

        return close.Count > 0 && splitting.Count > 0 ? [.. close, new PopupSeparator(), .. splitting] : [.. close, .. splitting];
    }

    bool HasTabsToTheRightOf(string key)
    {
        var index = Tabs.ToList().FindIndex(each => each.Key == key);
        // False for the last tab and for a key that is not in the list.
        return index >= 0 && index < Tabs.Count - 1;
    }

    /// <summary>
    /// Maps the chosen line key back to its callback; any unknown line does nothing.
    /// </summary>
    Task ChooseAsync(string key, string line) => line switch
    {
        CloseLine => OnClose.InvokeAsync(key),
        CloseOthersLine => OnCloseOthers.InvokeAsync(key),
        CloseToTheRightLine => OnCloseToTheRight.InvokeAsync(key),
        SplitRightLine => OnSplitRight.InvokeAsync(key),
        SplitDownLine => OnSplitDown.InvokeAsync(key),
        MoveLine => OnMoveToOtherGroup.InvokeAsync(key),
        UnsplitLine => OnUnsplit.InvokeAsync(key),
        _ => Task.CompletedTask
    };

    /// <summary>
    /// Holds the key and label of the tab the menu was opened for, where the popup is anchored, and
    /// its cells.
    /// </summary>
    sealed record Menu(string Key, string Label, PopupOrigin Origin, IReadOnlyList<PopupCell> Cells);
}
