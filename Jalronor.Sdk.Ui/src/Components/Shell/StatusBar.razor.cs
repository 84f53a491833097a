/*
 * Keeps a keyed map of drawn status bar entries for focus, and at most one open popup by key.
 * Closing a popup remembers its key, so the next render returns focus to the entry that opened it.
 */
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Shell;

public sealed partial class StatusBar : ComponentBase
{
    private readonly Dictionary<string, StatusBarItem?> _items = new(StringComparer.Ordinal);
    private readonly EventCallback _close;

    private string? _open;
    private string? _giveFocusBack;

    public StatusBar()
    {
        // Created once in the constructor, since it binds to this instance's Close.
        _close = EventCallback.Factory.Create(this, Close);
    }

    /// <summary>
    ///     The region's accessible name. It describes the region itself, not an entry inside it.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<StatusBarEntry> Breadcrumb { get; set; }

    [Parameter]
    public IReadOnlyList<StatusBarEntry> Widgets { get; set; } = [];


    /// <summary>Moves keyboard focus to the entry with the given key. A no-op before it draws.</summary>
    public ValueTask FocusAsync(string key) => _items.TryGetValue(key, out var item) ? item!.FocusAsync() : ValueTask.CompletedTask;


    protected override void OnParametersSet()
    {
        var drawn = Breadcrumb.Concat(Widgets).Select(entry => entry.Key).ToHashSet(StringComparer.Ordinal);

        // ToList copies the stale keys first, since removing entries while enumerating Keys would
        // throw.
        foreach (var key in _items.Keys.Where(key => !drawn.Contains(key)).ToList())
            _items.Remove(key);

        // Drops the open key if its entry is gone or no longer has a Popup.
        if (_open is not null && !Breadcrumb.Concat(Widgets).Any(entry => entry.Key == _open && entry.Popup is not null))
            _open = null;
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_giveFocusBack is { } key)
        {
            // Cleared before awaiting, so a render during the await won't focus the entry again.
            _giveFocusBack = null;
            await FocusAsync(key);
        }
    }


    /// <summary>
    /// Entries with a popup toggle it; others get their own OnClick.
    /// </summary>
    private EventCallback ActionOf(StatusBarEntry entry) =>
        entry.Popup is not null ? EventCallback.Factory.Create(this, () => Toggle(entry.Key)) : entry.OnClick;


    private void Toggle(string key)
    {
        // Pressing the open entry again closes it and returns focus; another key switches which
        // popup is open.
        if (_open == key)
            Close();
        else
            _open = key;
    }

    private void Close()
    {
        if (_open is null)
            return;

        // OnAfterRenderAsync focuses this key once the popup has gone.
        _giveFocusBack = _open;
        _open = null;
    }
}
