using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// The floating panel a trigger opens: a list of headers, rows, projects, separators, a search
/// box and footers. Its form and its chrome are CSS. Its placement comes from the panel's script
/// module, which measures the panel once it lands and places it inside the viewport. It has no
/// value of its own: a choice is handed upward through <see cref="OnChoose"/> or
/// <see cref="OnAction"/>.
/// </summary>
public sealed partial class Popup : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// How long the pointer rests on a row before the row's submenu opens, or before the open
    /// submenu closes when the row holds none.
    /// </summary>
    public static readonly TimeSpan SubmenuDelay = TimeSpan.FromMilliseconds(300);

    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Overlays/Popup.razor.js";

    private static int _popups;

    /// <summary>
    /// The counter is static and increments atomically, so each panel in the process gets its own
    /// id even when several render at once. Row ids are built from it, so a submenu's rows never
    /// share ids with its parent's rows.
    /// </summary>
    private readonly string _id = FormattableString.Invariant($"popup-{Interlocked.Increment(ref _popups)}");
    private ElementReference _panel;
    private IJSObjectReference? _module;
    private DotNetObjectReference<Popup>? _self;
    private CancellationTokenSource? _resting;

    /// <summary>
    /// This is null until the first OnParametersSet. KeyAt accepts a null list, so on that first
    /// pass both keys come back empty and the highlight falls to Opening().
    /// </summary>
    private IReadOnlyList<PopupCell> _drawn = null!;
    private (double X, double Y)? _placed;
    private string? _anchored;
    private (double Width, double Height)? _resized;
    private bool _entered;
    private bool _moved;
    private int _highlighted = -1;
    private int _submenu = -1;

    /// <summary>The cells a choice picks from, actions and submenus and separators and the rest.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<PopupCell> Cells { get; set; }

    /// <summary>
    /// What the panel is called to a screen reader.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// What the panel says of itself: whether its cells are menu items or listbox options.
    /// </summary>
    [Parameter]
    public PopupRole Role { get; set; } = PopupRole.Menu;

    /// <summary>
    /// The panel's width as a CSS length, or null for the menu's own width.
    /// </summary>
    [Parameter]
    public string? Width { get; set; }

    /// <summary>
    /// Whether the panel draws a grip its user can resize it by.
    /// </summary>
    [Parameter]
    public bool Resizable { get; set; }

    /// <summary>
    /// The rectangle the panel opens against, which is what decides where it sits.
    /// </summary>
    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    /// <summary>
    /// The element that opened the panel, handed to the script module when the panel is released.
    /// </summary>
    [Parameter]
    public ElementReference? Trigger { get; set; }

    /// <summary>
    /// The query shown in the panel's search box, when a <see cref="PopupSearch"/> cell draws one.
    /// </summary>
    [Parameter]
    public string? Search { get; set; }

    [Parameter]
    public EventCallback<string> SearchChanged { get; set; }

    /// <summary>
    /// Whether a choice leaves the panel open.
    /// </summary>
    [Parameter]
    public bool StaysOpen { get; set; }

    /// <summary>
    /// What a choice from a row hands back: its key.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnChoose { get; set; }

    /// <summary>
    /// What a choice of a row's action hands back: the row's key and the key of the action chosen.
    /// </summary>
    [Parameter]
    public EventCallback<PopupActionChoice> OnAction { get; set; }

    /// <summary>
    /// Asked whenever the panel is to close; a submenu's panel asks the one its parent supplied.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// The menu this one opens from: null for a menu a trigger opened, the parent panel for a
    /// submenu.
    /// </summary>
    [CascadingParameter]
    private Popup? Parent { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    /// <summary>
    /// Spells a row's shortcut and tells whether the held modifiers ask for a row's first action.
    /// </summary>
    [Inject]
    private Keyboard Keys { get; set; } = null!;

    /// <summary>
    /// The panel's own texts: its empty note and its grip's label.
    /// </summary>
    [Inject]
    private IStringLocalizer<Popup> Text { get; set; } = null!;

    /// <summary>
    /// The line whose submenu is open beside it, or null when none is open or the line cannot
    /// open one.
    /// </summary>
    private PopupLine? OpenSubmenu
    {
        get
        {
            // An index past the end can occur while new cells are arriving, so the range is
            // checked before indexing.
            if (_submenu < 0 || _submenu >= Cells.Count || Cells[_submenu] is not PopupLine opens
                || opens.Children is null || opens.Unavailable is not null)
                return null;

            return opens;
        }
    }

    private bool IsSubmenu => Parent is not null;

    /// <summary>
    /// Whether any row draws a glyph at all: an icon or a check state.
    /// </summary>
    private bool HasGlyphs => Cells.Any(cell => cell is PopupLine { Icon: not null } or PopupLine { Checked: not null });

    /// <summary>
    /// Whether any cell is a row at all: a panel without one draws its empty note instead.
    /// </summary>
    private bool HasLines => Cells.Any(cell => cell is PopupLine or PopupProject);

    /// <summary>
    /// Whether a cell is this menu's own search box.
    /// </summary>
    private bool HasSearch => Cells.Any(cell => cell is PopupSearch);

    /// <summary>
    /// One past the last cell the panel draws ahead of its rows: the headers and the search box
    /// at its top.
    /// </summary>
    private int HeadEnd
    {
        get
        {
            var until = 0;

            // Only the unbroken run of headers and search boxes at the very start counts as head.
            // A header that comes after a row is drawn among the rows.
            while (until < Cells.Count && Cells[until] is PopupHeader or PopupSearch)
                until++;

            return until;
        }
    }

    /// <summary>
    /// The first cell the panel draws after its rows: the footers at its bottom.
    /// </summary>
    private int FootStart
    {
        get
        {
            var from = Cells.Count;

            // The scan stops at HeadEnd, so head and foot never claim the same cell. For cells
            // made only of footers, HeadEnd is 0 and FootStart is 0, so every cell is drawn in the
            // foot.
            while (from > HeadEnd && Cells[from - 1] is PopupFooter)
                from--;

            return from;
        }
    }

    /// <summary>
    /// The menu's own width class applies only to a top-level menu with no explicit Width.
    /// </summary>
    private string Classes => string.Join(' ', new[]
    {
        "popup",
        Role == PopupRole.Menu && Width is null && !IsSubmenu ? "popup-menu" : null,
        IsSubmenu ? "popup-submenu" : null,
    }.OfType<string>());

    private string? Style
    {
        get
        {
            // The invariant culture keeps a decimal point in the CSS. For example, 240.5 is
            // written "240.5px" and never "240,5px". A size the user dragged to takes the place of
            // Width.
            var sized = _resized is var (wide, tall)
                ? $"width: {wide.ToString(CultureInfo.InvariantCulture)}px; height: {tall.ToString(CultureInfo.InvariantCulture)}px; "
                : Width is not null ? $"width: {Width}; " : null;

            // Nothing is drawn until the measured position arrives after the first render, so a
            // panel never shows once at the origin: it is laid out hidden there to be measured.
            var placed = _placed is var (left, top) ? $"left: {left.ToString(CultureInfo.InvariantCulture)}px; top: {top.ToString(CultureInfo.InvariantCulture)}px;" : "left: 0; top: 0; visibility: hidden;";

            return sized + placed;
        }
    }

    /// <summary>
    /// Closes the panel on the script module's request.
    /// </summary>
    [JSInvokable]
    public Task CloseAsync() => InvokeAsync(() => OnClose.InvokeAsync());

    /// <summary>
    /// Takes the size the panel was resized to, in CSS pixels.
    /// </summary>
    [JSInvokable]
    public Task ResizedAsync(double width, double height) =>
        InvokeAsync(() => { _resized = (width, height); StateHasChanged(); });

    public async ValueTask DisposeAsync()
    {
        // A wait still running when the panel is torn down is cancelled, so it never writes to a
        // disposed component.
        StopResting();

        if (_module is not null)
        {
            try
            {
                // The trigger is passed along so the script can act on the element that opened the
                // panel. A lost circuit makes both calls throw, and that is caught below.
                await _module.InvokeVoidAsync("release", [_id, Trigger]).AsTask();
                await _module.DisposeAsync().AsTask();
            }
            catch (Exception lost) when (lost is JSDisconnectedException or TaskCanceledException)
            {
                // The circuit is gone already: there is nothing left to unhook.
            }
        }

        // This is disposed after the module, so the script can still reach the callback handle
        // while it releases.
        _self?.Dispose();
    }

    protected override void OnParametersSet()
    {
        // New cells keep the highlighted row and the open submenu by their keys rather than their
        // indices; a highlight whose row is gone falls back to the opening row.
        if (_drawn != Cells)
        {
            // Both keys are read from the old list before it is replaced. Reading them afterwards
            // would look the old indices up in the new cells.
            var highlighted = KeyAt(_drawn, _highlighted);
            var open = KeyAt(_drawn, _submenu);

            _drawn = Cells;
            // A key that is now missing, or whose row can no longer be chosen, loses the highlight
            // to the opening row. An open submenu in that case simply closes.
            _highlighted = IndexOf(highlighted) ?? Opening();
            _submenu = IndexOf(open) ?? -1;
        }

        // This also closes a submenu when its row kept its key but became unavailable or lost its
        // children. Without it, _submenu would keep pointing at a row that draws no submenu.
        if (OpenSubmenu is null)
            _submenu = -1;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _self = DotNetObjectReference.Create(this);
            _module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

            // The module is given the panel, its id and the callback handle before any measuring.
            // The early return means "enter" waits for the render that shows the placed panel.
            await _module.InvokeVoidAsync("open", _panel, _id, _self, Origin.AnchorId);
            await PlaceAsync(_module);
            return;
        }

        if (_module is null)
            return;

        // A submenu whose anchor changed is anchored anew and placed again.
        if (IsSubmenu && Origin.AnchorId != _anchored)
        {
            await _module.InvokeVoidAsync("anchor", _id, Origin.AnchorId);
            await PlaceAsync(_module);
            return;
        }

        // This runs once, and only after a render that carried a measured position, so the entry
        // starts from where the panel actually sits.
        if (_placed is not null && !_entered)
        {
            _entered = true;
            await _module.InvokeVoidAsync("enter", _panel);
        }

        if (_moved && LineId(_highlighted) is { } id)
        {
            // The flag is cleared before the script call, so one move asks for one reveal.
            _moved = false;
            await _module.InvokeVoidAsync("reveal", _panel, id);
        }
    }

    /// <summary>
    /// Measures the panel where it landed and turns the origin into the spot it is drawn at: a
    /// submenu's beside its row, any other panel's fitted to its origin and the viewport. A failed
    /// read leaves the origin as it was.
    /// </summary>
    private async Task PlaceAsync(IJSObjectReference module)
    {
        _anchored = Origin.AnchorId;

        // A null measure keeps the panel at the origin's own coordinates, so it still becomes
        // visible.
        var measure = await module.ReadAsync("measure", ModuleJsonContext.Default.PopupMeasure, _panel, _anchored);

        _placed = measure is null
            ? (Origin.X, Origin.Y)
            : IsSubmenu
                ? PopupPlacement.Beside(measure)
                : PopupPlacement.Fit(measure, Origin);

        StateHasChanged();
    }

    /// <summary>
    /// A row's element id: the id the highlight is the active descendant by, and the one the
    /// panel's reveal scrolls to.
    /// </summary>
    private string? LineId(int index) =>
        index < 0 ? null : FormattableString.Invariant($"{_id}-{index}");

    /// <summary>
    /// Whether a key can land on the cell: a project, or a line that is not unavailable.
    /// </summary>
    private bool Choosable(int index) =>
        Cells[index] is PopupProject or PopupLine { Unavailable: null };

    /// <summary>
    /// The key the thing drawn at <paramref name="index"/> is known by, none for a cell that
    /// carries no key or an index that is gone.
    /// </summary>
    private static string? KeyAt(IReadOnlyList<PopupCell>? cells, int index) => cells is not null && index >= 0 && index < cells.Count
        ? cells[index] switch { PopupLine line => line.Key, PopupProject project => project.Key, _ => null }
        : null;

    /// <summary>
    /// Where the thing known by <paramref name="key"/> is drawn, none when no row carries it or
    /// the row carrying it cannot be chosen.
    /// </summary>
    private int? IndexOf(string? key)
    {
        if (key is null)
            return null;

        for (var at = 0; at < Cells.Count; at++)
        {
            if (KeyAt(Cells, at) != key)
                continue;

            // Only the first row carrying the key is considered. If that row is unavailable, a
            // later row with the same key is never found.
            return Choosable(at) ? at : null;
        }

        return null;
    }

    /// <summary>
    /// The row the highlight lands on when the panel opens: the first checked row, else the first
    /// thing a key could reach.
    /// </summary>
    private int Opening()
    {
        for (var at = 0; at < Cells.Count; at++)
        {
            // This runs before anything else, so a checked row wins over an earlier row that could
            // merely be chosen.
            if (Choosable(at) && Cells[at] is PopupLine { Checked: true } or PopupProject { Checked: true })
                return at;
        }

        // Stepping forward from -1 lands on the first choosable cell.
        return OptionSteps.Step(Cells.Count, Choosable, -1, 1);
    }

    /// <summary>
    /// The role one row's element speaks: a listbox's rows are options, a menu's checkable rows
    /// checkboxes, else plain items.
    /// </summary>
    private string RoleOf(int index) => Role == PopupRole.Listbox
        ? "option"
        : Cells[index] is PopupLine { Checked: not null } or PopupProject { Checked: true }
            ? "menuitemcheckbox"
            : "menuitem";

    /// <summary>
    /// The check state the row's element names: a checkable line's state, a checked project's
    /// tick, nothing otherwise.
    /// </summary>
    private static string? CheckedOf(PopupCell cell) => cell switch
    {
        PopupLine { Checked: { } picked } => picked ? "true" : "false",
        PopupProject { Checked: true } => "true",
        _ => null,
    };

    /// <summary>
    /// An unavailable row draws its reason beneath its label, so it also takes the two-line class.
    /// </summary>
    private string LineClasses(int index, string? kind) => string.Join(' ', new[]
    {
        "popup-line",
        kind,
        index == _highlighted ? "popup-line-highlighted" : null,
        Cells[index] is PopupLine { Unavailable: not null } ? "popup-line-unavailable popup-line-two" : null,
    }.OfType<string>());

    /// <summary>
    /// What one key does inside the panel: the arrows move the highlight or open and leave a
    /// submenu, Enter presses the highlighted row (or chooses its first action while the
    /// open-aside modifier is held), Escape closes.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key)
    {
        switch (key.Key)
        {
            case "ArrowDown":
                Move(1);
                return Task.CompletedTask;

            case "ArrowUp":
                Move(-1);
                return Task.CompletedTask;

            case "ArrowRight" when _highlighted >= 0 && Cells[_highlighted] is PopupLine { Children: not null }:
                OpenTheSubmenu(_highlighted);
                return Task.CompletedTask;

            // This guarded case must stay above the plain Enter case. Otherwise the modifier would
            // never reach the row's first action.
            case "Enter" when _highlighted >= 0 && FirstAction(_highlighted) is { } action
                && Keys.OpensAside(key.MetaKey, key.CtrlKey):
                return ActAsync(_highlighted, action);

            case "Enter" when _highlighted >= 0:
                return PressLineAsync(_highlighted);

            // ArrowLeft falls through to Escape only inside a submenu. In a top-level panel it
            // does nothing.
            case "ArrowLeft" when IsSubmenu:
            case "Escape":
                return OnClose.InvokeAsync();

            default:
                return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Moves the highlight one choosable line, and asks for the new line to be revealed after the
    /// next render when it moved.
    /// </summary>
    private void Move(int by)
    {
        var next = OptionSteps.Step(Cells.Count, Choosable, _highlighted, by);

        // A move that found no other row leaves _moved false, so nothing scrolls.
        _moved = next != _highlighted;
        _highlighted = next;
    }

    /// <summary>
    /// The row's first action, which is what the open-aside modifier chooses over the row itself.
    /// </summary>
    private PopupLineAction? FirstAction(int index) => Cells[index] switch
    {
        PopupLine { Actions: [var first, ..] } => first,
        PopupProject { Actions: [var first, ..] } => first,
        _ => null,
    };

    /// <summary>
    /// What a confirm does to the line at <paramref name="index"/>: an unavailable line takes
    /// nothing, a line with a submenu opens it, any other row chooses itself.
    /// </summary>
    private Task PressLineAsync(int index) => Cells[index] switch
    {
        PopupLine { Unavailable: not null } => Task.CompletedTask,
        PopupLine { Children: not null } => OpenAsync(index),
        PopupLine line => ChooseAsync(line.Key),
        PopupProject project => ChooseAsync(project.Key),
        _ => Task.CompletedTask,
    };

    /// <summary>
    /// What a click does to the line at <paramref name="index"/>: its first action chosen while
    /// the open-aside modifier is held, else what a confirm does.
    /// </summary>
    private Task ClickLineAsync(int index, MouseEventArgs pointer) =>
        FirstAction(index) is { } action && Keys.OpensAside(pointer.MetaKey, pointer.CtrlKey)
            ? ActAsync(index, action)
            : PressLineAsync(index);

    /// <summary>
    /// A choice's own action: the line and the action are handed back together and the panel
    /// closes.
    /// </summary>
    private async Task ActAsync(int index, PopupLineAction action)
    {
        // Actions are only read from lines and projects, so any other cell here means the caller
        // broke that rule.
        var line = Cells[index] switch
        {
            PopupLine row => row.Key,
            PopupProject project => project.Key,

            // FirstAction only reads a line's or a project's actions, so the row here carries one.
            _ => throw new InvalidOperationException("Only a line or a project carries actions."),
        };

        // An action always closes the panel, whatever StaysOpen says.
        await OnAction.InvokeAsync(new() { Line = line, Action = action.Key });
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// The row's pick, and the panel's close unless it stays open.
    /// </summary>
    private async Task ChooseAsync(string key)
    {
        await OnChoose.InvokeAsync(key);

        if (!StaysOpen)
            await OnClose.InvokeAsync();
    }

    /// <summary>
    /// An action chosen in the submenu this panel has open: relayed upward, and the panel closes.
    /// </summary>
    private async Task ActInTheSubmenuAsync(PopupActionChoice choice)
    {
        // The parent closes as well, so the choice closes the whole chain of panels.
        await OnAction.InvokeAsync(choice);
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// A pointer at the line: the highlight answers at once, and after
    /// <see cref="SubmenuDelay"/> the line's submenu opens, or the open one closes when the line
    /// holds none. Nothing waits when that is already so, and a later rest cancels the wait.
    /// </summary>
    private async Task RestAsync(int index)
    {
        // Cancelling first means only the latest row the pointer rests on can change the submenu.
        StopResting();

        if (!Choosable(index))
            return;

        _highlighted = index;

        var opens = Cells[index] is PopupLine { Children: not null };
        // No wait starts when the state is already right: the row's own submenu is open, or no
        // submenu is open for a row without one.
        if (opens ? _submenu == index : _submenu < 0)
            return;

        var resting = new CancellationTokenSource();
        _resting = resting;

        try
        {
            // The wait runs on the injected TimeProvider, so a test clock can move it forward.
            await Task.Delay(SubmenuDelay, Clock, resting.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // The event handler completes after this line, and Blazor renders then, which opens or
        // drops the submenu on screen.
        _submenu = opens ? index : -1;
    }

    /// <summary>
    /// The pointer came onto the submenu this panel has open: any wait still running is dropped,
    /// and the highlight returns to the submenu's row.
    /// </summary>
    private void KeepTheSubmenu()
    {
        StopResting();

        // Moving from the parent onto the submenu passes over other rows and moves the highlight.
        // This puts it back on the row the submenu belongs to.
        if (_submenu >= 0)
            _highlighted = _submenu;
    }

    private void OpenTheSubmenu(int index)
    {
        StopResting();
        _highlighted = index;
        _submenu = index;
    }

    /// <summary>
    /// A line's submenu opened by the row's own click or key, at once.
    /// </summary>
    private Task OpenAsync(int index)
    {
        OpenTheSubmenu(index);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Dropping back to the parent's list: the highlight stays on the row the submenu came from.
    /// </summary>
    private void CloseTheSubmenu()
    {
        // _highlighted is left alone, so the keyboard carries on from the submenu's row.
        StopResting();
        _submenu = -1;
    }

    private void StopResting()
    {
        // Cancel comes before Dispose, so a pending delay ends through its cancellation path,
        // which returns without changing anything.
        _resting?.Cancel();
        _resting?.Dispose();
        _resting = null;
    }
}
