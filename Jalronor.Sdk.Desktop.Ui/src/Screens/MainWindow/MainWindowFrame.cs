using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Components.Account;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>The desktop’s main window: a toolbar, the editor in the centre, and tool windows
/// docked, undocked or floating around it, with stripes of buttons to show and hide them. The
/// arrangement is read for each scope and saved as it changes.</summary>
public sealed class MainWindowFrame : ComponentBase, IDisposable
{
    /// <summary>How long to hold off before remembering a change.</summary>
    public static readonly TimeSpan SaveInterval = TimeSpan.FromMilliseconds(500);

    // The CSS variable holding a side’s length.
    private const string ToolWindowSize = "--tool-window-size";

    // The pane area assumed until the first size comes in.
    private const int UnmeasuredWidth = 1200, UnmeasuredHeight = 700;

    // The menu’s keys.
    private const string TheMove = "move", TheSplit = "split", TheMode = "mode";
    private const string TheMaximize = "maximize", TheHide = "hide";

    // Lifetime.
    private readonly CancellationTokenSource _leaving = new();
    private bool _disposed;

    // What is known of — its rendered windows, its buttons, where each side holds its lengths.
    private readonly Dictionary<string, ToolWindow> _windows = new(StringComparer.Ordinal);
    private readonly Dictionary<string, StripeButton> _buttons = new(StringComparer.Ordinal);
    private readonly Dictionary<ToolWindowSide, int> _lengths = [];

    // How each side’s length is divided among the windows on it, keyed by side and name. Only
    // what was dragged since the arrangement was last read; without it the split is even.
    private readonly Dictionary<(ToolWindowSide Side, string Name), double> _fractions = [];

    // The measured pane area, which caps how far the sides may grow.
    private int? _width, _height;

    // The arrangement in hand, the scope the reading of it was for, the read in flight and
    // the saves queued behind it.
    private string? _scopeOf, _reading;
    private SpacedSave? _save;

    // The window whose options are open, where the menu opens, and the one to focus after render.
    private (string Name, PopupOrigin Origin)? _menu;
    private string? _focusAfterRender;

    /// <summary>Which window’s arrangement this is. When it changes, the arrangement is read anew.</summary>
    [Parameter, EditorRequired] public required string Scope { get; set; }

    /// <summary>The tool windows on offer. Where they are is taken from the arrangement.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<MainWindowToolWindow> ToolWindows { get; set; }

    /// <summary>The toolbar’s colour.</summary>
    [Parameter] public ProjectColor? Color { get; set; }

    /// <summary>The editor’s own buttons, on the left of the toolbar.</summary>
    [Parameter] public RenderFragment? ToolbarStart { get; set; }

    /// <summary>The editor’s own buttons, on the right of the toolbar, just before the account.</summary>
    [Parameter] public RenderFragment? ToolbarEnd { get; set; }

    /// <summary>The product named in the settings menu.</summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>What goes in the settings menu’s badge, when there is no <see cref="Logo"/>.</summary>
    [Parameter] public string? Initials { get; set; }

    /// <summary>The address of the image the settings menu’s About window draws as the mark.</summary>
    [Parameter] public string? Logo { get; set; }

    /// <summary>The version shown in the settings menu.</summary>
    [Parameter] public string? Version { get; set; }

    /// <summary>The settings menu’s colour.</summary>
    [Parameter] public ProjectColor BrandColor { get; set; } = ProjectColor.Rust;

    /// <summary>The libraries and projects listed in the settings menu’s About window.</summary>
    [Parameter] public IReadOnlyList<ThirdPartyNotice> Notices { get; set; } = [];

    /// <summary>The further facts listed in the About window.</summary>
    [Parameter] public IReadOnlyList<AboutFact> Facts { get; set; } = [];

    /// <summary>The window element’s id, and the prefix of its parts’ ids.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Somebody chose <i>Sign out</i> in the account menu.</summary>
    [Parameter] public EventCallback OnSignOut { get; set; }

    /// <summary>Somebody chose <i>Leave non-commercial mode</i> in the account menu.</summary>
    [Parameter] public EventCallback OnLeaveNonCommercial { get; set; }

    /// <summary>A strip above the body.</summary>
    [Parameter] public RenderFragment? Banner { get; set; }

    /// <summary>The editor in the centre, given the arrangement in hand.</summary>
    [Parameter, EditorRequired] public required RenderFragment<WindowArrangement> Editor { get; set; }

    /// <summary>The strip along the bottom.</summary>
    [Parameter] public RenderFragment? StatusBar { get; set; }

    /// <summary>Anything rendered after the window’s own parts.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private TimeProvider Clock { get; set; } = null!;
    [Inject] private Jalronor.Sdk.Ui.Keyboard Keyboard { get; set; } = null!;
    [Inject] private IStringLocalizer<MainWindowFrame> Text { get; set; } = null!;

    /// <summary>What the window is in, once it is.</summary>
    public WindowArrangement? Arrangement => _arrangement;
    private WindowArrangement? _arrangement;

    /// <summary>Opens the named window, restoring any other window that is maximized.</summary>
    public Task OpenAsync(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        if (_arrangement is not { } arrangement) return Task.CompletedTask;

        // Opening a window other than the maximized one restores the maximized window first.
        // Otherwise the window just opened would stay covered.
        var onTop = arrangement.Maximized is { } maximized && maximized != name
            ? arrangement.WithMaximized(null)
            : arrangement;
        var task = ArrangeAsync(onTop.Opened(name));
        // These public methods can be called from outside an event handler, so a render is
        // requested explicitly.
        StateHasChanged();
        return task;
    }

    /// <summary>Applies a change to the arrangement in hand and saves it.</summary>
    public Task ChangeArrangementAsync(Func<WindowArrangement, WindowArrangement> change)
    {
        ArgumentNullException.ThrowIfNull(change);
        if (_arrangement is not { } current) return Task.CompletedTask;

        var changed = change(current);
        // A change that returns null is reported against the change parameter, because that is
        // where the null came from.
        ArgumentNullException.ThrowIfNull(changed, nameof(change));
        var task = ArrangeAsync(changed);
        StateHasChanged();
        return task;
    }

    /// <summary>Gives the named window’s stripe button keyboard focus.</summary>
    public ValueTask FocusStripeButtonAsync(string name) =>
        _buttons.TryGetValue(name, out var button) ? button.FocusAsync() : ValueTask.CompletedTask;

    public void Dispose()
    {
        // Dispose may be called more than once, so the flag makes the second call a no-op. The
        // saver is disposed before the token is cancelled so that no save can start on a cancelled
        // token.
        if (_disposed) return;
        _disposed = true;
        _save?.Dispose();
        _leaving.Cancel();
        _leaving.Dispose();
    }

    /// <summary>Reads the arrangement whenever the scope changes.</summary>
    protected override async Task OnParametersSetAsync()
    {
        ArgumentNullException.ThrowIfNull(Scope);
        ArgumentNullException.ThrowIfNull(ToolWindows);

        // Nothing to do when this scope is being read, or is already read with no other read in flight.
        if (_reading is null ? Scope == _scopeOf : Scope == _reading) return;

        var scope = Scope;
        _reading = scope;
        // The old scope's saver is disposed before the read begins. Otherwise a save queued for
        // the previous scope could fire while _scopeOf still names it, against an arrangement that
        // is about to be replaced. ArrangeAsync does nothing until the new saver exists.
        _save?.Dispose();
        WindowArrangement read;
        try
        {
            read = await Dispatcher.QueryAsync(new GetWindowArrangement(scope), _leaving.Token);
        }
        catch (OperationCanceledException) when (_disposed) { return; }

        // Another scope may have been asked for while this one was being read.
        if (_reading != scope) return;

        _reading = null;
        _arrangement = read;
        _scopeOf = scope;
        // The open menu and any dragged split fractions belong to the previous arrangement, so
        // both are cleared with it. The stacks then go back to an even split until someone drags
        // again.
        _menu = null;
        _fractions.Clear();
        // A fresh saver is made for each scope read, so saves spaced by SaveInterval always go to
        // the scope that _scopeOf now names.
        _save = new SpacedSave(Clock, SaveInterval, InvokeAsync, SaveAsync);
    }

    // Holds off rendering while a newly chosen scope’s arrangement is still being read.
    protected override bool ShouldRender() => _arrangement is null || _scopeOf == Scope;

    /// <summary>Lets go of references to what is no longer drawn, and focuses the window or
    /// button asked for.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        LetGoOfWhatIsNotDrawn();

        if (_focusAfterRender is not { } name) return;
        _focusAfterRender = null;

        // Focus goes to the window's options only when the window is open, not covered by a
        // maximized window, and its reference has been captured. Otherwise focus falls back to its
        // stripe button, for example after hiding it or when a menu closes on a hidden window.
        if (IsOpen(name) && !IsHiddenByTheMaximized(name) && _windows.TryGetValue(name, out var tool))
            await tool.FocusOptionsAsync();
        else if (_buttons.TryGetValue(name, out var button))
            await button.FocusAsync();
    }

    private void LetGoOfWhatIsNotDrawn()
    {
        // The keys are copied with ToList because removing from a Dictionary while enumerating it
        // throws. References to windows that are no longer open are dropped, so they cannot be
        // focused after they are gone.
        foreach (var name in _windows.Keys.Where(name => !IsOpen(name)).ToList())
            _windows.Remove(name);
        // A button's reference is dropped when its tool is no longer offered in ToolWindows, or
        // when there is no arrangement at all.
        foreach (var name in _buttons.Keys.Where(name => _arrangement is null || Find(name) is null).ToList())
            _buttons.Remove(name);
    }

    /// <summary>Remembers a new arrangement and asks for it to be saved.</summary>
    private Task ArrangeAsync(WindowArrangement arrangement)
    {
        _arrangement = arrangement;
        return _save?.AskAsync(_leaving.Token) ?? Task.CompletedTask;
    }

    /// <summary>Saves the arrangement for the scope it was read for; failures to write are ignored.</summary>
    private async Task SaveAsync(CancellationToken cancellationToken)
    {
        // The arrangement and scope are read when the save actually runs, not when it was asked
        // for. Several changes within SaveInterval therefore end in one write of the latest state.
        if (_arrangement is not { } arrangement || _scopeOf is not { } scope) return;

        try
        {
            await Dispatcher.SendAsync(new SaveWindowArrangement(scope, arrangement), cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ObjectDisposedException) { }
    }

    /// <summary>The window called this of those this window holds — or none.</summary>
    private MainWindowToolWindow? Find(string name) =>
        ToolWindows.FirstOrDefault(tool => tool.Name == name);

    /// <summary>Where a window is, as the arrangement says.</summary>
    private ToolWindowPosition? PositionOf(string name) => _arrangement!.PositionOf(name);

    /// <summary>Whether the named window is among those open, whether or not the maximized one
    /// covers it.</summary>
    private bool IsOpen(string name) =>
        _arrangement is { } arrangement && arrangement.ToolWindows.TryGetValue(name, out var position) && position.IsOpen;

    /// <summary>The windows on a side, in the order their stripe gives them.</summary>
    private List<MainWindowToolWindow> ButtonsOn(ToolWindowSide side) =>
        ToolWindows.Select((tool, index) => (Tool: tool, Index: index))
            .Where(each => PositionOf(each.Tool.Name)!.Side == side)
            .OrderBy(each => PositionOf(each.Tool.Name)!.Order)
            .ThenBy(each => each.Index)
            .Select(each => each.Tool)
            .ToList();

    private List<MainWindowToolWindow> DockedOpenOn(ToolWindowSide side) =>
        ButtonsOn(side)
            .Where(tool => PositionOf(tool.Name) is { IsOpen: true, Mode: ToolWindowMode.Docked })
            .ToList();

    private List<MainWindowToolWindow> UndockedOpen =>
        ToolWindows.Where(tool => PositionOf(tool.Name) is { IsOpen: true, Mode: ToolWindowMode.Undocked }).ToList();

    private List<MainWindowToolWindow> FloatingOpen =>
        ToolWindows.Where(tool => PositionOf(tool.Name) is { IsOpen: true, Mode: ToolWindowMode.Floating }).ToList();

    /// <summary>
    /// A maximized name counts only while that window is still offered, open and docked. A stale
    /// name left in the arrangement, for example for a window that has since gone floating or been
    /// removed, hides nothing.
    /// </summary>
    private string? MaximizedNow =>
        _arrangement?.Maximized is { } maximized && Find(maximized) is not null
            && PositionOf(maximized) is { IsOpen: true, Mode: ToolWindowMode.Docked }
                ? maximized
                : null;

    /// <summary>
    /// A maximized bottom window hides the whole top row: the left side, the editor and the right
    /// side.
    /// </summary>
    private bool IsTheTopHidden => MaximizedNow is { } name && PositionOf(name)!.Side == ToolWindowSide.Bottom;

    private bool IsMaximizedOn(ToolWindowSide side) =>
        MaximizedNow is { } name && PositionOf(name)!.Side == side;

    /// <summary>
    /// A maximized window hides every side but its own.
    /// </summary>
    private bool IsHiddenBySide(ToolWindowSide side) =>
        MaximizedNow is { } name && PositionOf(name)!.Side != side;

    private bool IsHiddenByTheMaximized(string name) => MaximizedNow is { } maximized && maximized != name;

    /// <summary>The window element’s id, if one was given.</summary>
    private string? WindowId => string.IsNullOrEmpty(Id) ? null : Id;

    private string IdPrefix => WindowId is { } own ? own : "main-window";
    /// <summary>
    /// Without an Id, a window named "files" gets "main-window-tool-files". With one, the given Id
    /// replaces the prefix.
    /// </summary>
    private string IdOf(string name) => $"{IdPrefix}-tool-{name}";
    private static string SideName(ToolWindowSide side) => side switch
    {
        ToolWindowSide.Left => "left",
        ToolWindowSide.Right => "right",
        _ => "bottom",
    };

    private string SideId(ToolWindowSide side) => $"{IdPrefix}-side-{SideName(side)}";

    private ToolWindowPlacement PlacementOf(string name) => PositionOf(name)!.Side switch
    {
        ToolWindowSide.Right => ToolWindowPlacement.Right,
        ToolWindowSide.Bottom => ToolWindowPlacement.Bottom,
        _ => ToolWindowPlacement.Left,
    };

    private ToolWindowLimits LimitsOn(ToolWindowSide side) =>
        (ToolWindowSizing.IsUnder(side) ? _height : _width) is { } area
            ? ToolWindowSizing.LimitsWithin(side, area, ToolWindowSizing.MinimumOn(side), ToolWindowSizing.EditorMinimumOn(side))
            : ToolWindowSizing.Unmeasured(side);

    private SplitterLimits SplitterLimitsOn(ToolWindowSide side)
    {
        var limits = LimitsOn(side);

        return new SplitterLimits { Minimum = limits.Minimum, Maximum = limits.Maximum, Default = limits.Default };
    }

    /// <summary>The window whose size is a side’s length: the first open docked one, else the
    /// first on the side.</summary>
    private MainWindowToolWindow? SizedOn(ToolWindowSide side) =>
        DockedOpenOn(side).FirstOrDefault() ?? ButtonsOn(side).FirstOrDefault();

    /// <summary>The length a side is worth right now — its window’s size, as far as the side’s
    /// limits allow.</summary>
    private int SizeOn(ToolWindowSide side)
    {
        var limits = LimitsOn(side);
        var tool = SizedOn(side);
        if (tool is null) return limits.Default;

        // Math.Clamp throws when its maximum is below its minimum. In a cramped area the limits
        // can end up that way, so the maximum is raised to at least the minimum, and the minimum
        // wins.
        return Math.Clamp(PositionOf(tool.Name)!.Size, limits.Minimum, Math.Max(limits.Minimum, limits.Maximum));
    }

    private string SideStyle(ToolWindowSide side) =>
        FormattableString.Invariant($"{ToolWindowSize}: {SizeOn(side)}px");

    private string UndockedStyle(string name)
    {
        var side = PositionOf(name)!.Side;
        var limits = LimitsOn(side);
        // This is the same clamp as SizeOn, applied to the undocked window's own size instead of
        // the side's sized window.
        var size = Math.Clamp(PositionOf(name)!.Size, limits.Minimum, Math.Max(limits.Minimum, limits.Maximum));

        return FormattableString.Invariant($"{ToolWindowSize}: {size}px");
    }

    private string? ResizeLabelOf(ToolWindowSide side) =>
        SizedOn(side) is { } tool ? Text["MainWindowFrame_Resize", tool.Title].Value : null;

    // How a side’s measured length divides among its open docked windows — by the fractions
    // dragged to, evenly otherwise.
    private IReadOnlyList<int> SharesOn(ToolWindowSide side)
    {
        var docked = DockedOpenOn(side);
        // Before the stack reports its length, the total is 0, so every share is 0.
        var total = _lengths.GetValueOrDefault(side);
        var shares = new int[docked.Count];
        var taken = 0;

        // Every stacked window except the last gets a rounded share, and the last takes whatever
        // remains, so the shares always add up to the side's length. For example, 601 px across
        // three windows with no fractions gives round(200.33) = 200, then 200, then 201. When
        // dragged fractions add up to more than the whole, the last share is held at 0 rather than
        // going negative.
        for (var i = 0; i < docked.Count - 1; i++)
        {
            var kept = _fractions.TryGetValue((side, docked[i].Name), out var share)
                ? share
                : (double)1 / docked.Count;
            shares[i] = (int)Math.Round(kept * total);
            taken += shares[i];
        }

        // The last of them takes what is left over.
        if (docked.Count > 0) shares[^1] = Math.Max(total - taken, 0);
        return shares;
    }

    private IReadOnlyList<SplitterLimits> SplitsOn(ToolWindowSide side)
    {
        var shares = SharesOn(side);
        // Each splitter between two neighbours keeps at least 180 px on the bottom and 120 px on
        // the left or right. It moves within the neighbours' combined length and defaults to
        // halving it. For example, shares of 200 and 400 on a side give a minimum of 120, a
        // maximum of 480 and a default of 300.
        var least = ToolWindowSizing.IsUnder(side) ? 180 : 120;
        var splits = new List<SplitterLimits>();
        splits.AddRange((from pair in shares.Zip(shares.Skip(1)) select pair.First + pair.Second)
            .Select(both => new SplitterLimits { Minimum = least, Maximum = both - least, Default = both / 2 }));

        return splits;
    }

    /// <summary>The share of its side a docked window is given — none for the last in its stack,
    /// nor while the side is unmeasured or none of its windows has been resized.</summary>
    private int? ShareOf(string name)
    {
        if (PositionOf(name)!.Mode != ToolWindowMode.Docked) return null;

        var side = PositionOf(name)!.Side;
        var docked = DockedOpenOn(side);
        var index = docked.FindIndex(tool => tool.Name == name);
        // Null leaves a window to size itself. This applies to the last window in a stack, which
        // fills the rest; to any window while the side's length is unknown; and to all of them
        // until a drag has recorded a fraction, which keeps the layout's own even split.
        if (index < 0 || index >= docked.Count - 1 || !_lengths.ContainsKey(side)
            || !docked.Any(tool => _fractions.ContainsKey((side, tool.Name)))) return null;

        return SharesOn(side)[index];
    }

    /// <summary>Remembers the fractions a drag between two stacked windows left them.</summary>
    private void ResizeTheShare(ToolWindowSide side, ItemResized<MainWindowToolWindow> resized)
    {
        var total = _lengths.GetValueOrDefault(side);
        // With no measured length yet, there is nothing to divide by, so the drag is not recorded.
        if (total <= 0) return;

        // Fractions are kept rather than pixels so that the split follows the side when the side
        // itself is resized.
        _fractions[(side, resized.Item.Name)] = (double)resized.Size / total;
        _fractions[(side, resized.Neighbour.Name)] = (double)resized.NeighbourSize / total;
    }

    private Task ResizeAsync(ToolWindowSide side, int size)
    {
        if (SizedOn(side) is not { } tool) return Task.CompletedTask;
        return ArrangeAsync(_arrangement!.Resized(tool.Name, size));
    }

    /// <summary>Remembers a side’s measured length.</summary>
    private void TakeTheLength(ToolWindowSide side, int length) => _lengths[side] = length;

    /// <summary>Remembers the pane area’s width or height, measured along a side.</summary>
    private void Measure(ToolWindowSide side, int area)
    {
        if (ToolWindowSizing.IsUnder(side)) _height = area;
        else _width = area;
    }

    /// <summary>Remembers the whole pane area at once — a floating window’s bounds are held to both.</summary>
    private void Measure(AreaSize area)
    {
        _width = area.Width;
        _height = area.Height;
    }

    /// <summary>
    /// Floating windows are placed against these assumed 1200 by 700 px until a real measurement
    /// arrives.
    /// </summary>
    private (int Width, int Height) ThePanes =>
        (_width ?? UnmeasuredWidth, _height ?? UnmeasuredHeight);

    private FloatingBounds FloatingBoundsOf(string name)
    {
        var (width, height) = ThePanes;
        // A window with no stored bounds is centred in the pane area.
        var bounds = PositionOf(name)!.Bounds?.Within(width, height) ?? ToolWindowBounds.CentredIn(width, height);

        return new() { X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height };
    }

    private Task PlaceAsync(string name, FloatingBounds bounds)
    {
        // A late place event for a window that is no longer floating is ignored, so it cannot
        // store bounds for a docked window.
        if (PositionOf(name)!.Mode != ToolWindowMode.Floating) return Task.CompletedTask;

        var (width, height) = ThePanes;

        return ArrangeAsync(_arrangement!.FloatingAt(
            name,
            new ToolWindowBounds { X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height },
            width,
            height));
    }

    /// <summary>Hides an open window, opens a closed one — focusing an undocked one after render.</summary>
    private Task ToggleAsync(string name)
    {
        if (IsOpen(name))
            return ArrangeAsync(Unmaximized(name).Hidden(name));

        // Only an opened undocked window takes focus. Docked and floating windows are opened
        // without moving focus.
        if (PositionOf(name)!.Mode == ToolWindowMode.Undocked)
            _focusAfterRender = name;

        return OpenAsync(name);
    }

    /// <summary>Hides a window, restoring it first if it is maximized, and focuses its button
    /// after render.</summary>
    private Task HideAsync(string name)
    {
        _focusAfterRender = name;
        return ArrangeAsync(Unmaximized(name).Hidden(name));
    }

    /// <summary>Dropping out of being maximized, if that is what this window is.</summary>
    private WindowArrangement Unmaximized(string name) =>
        _arrangement!.Maximized == name ? _arrangement.WithMaximized(null) : _arrangement;

    /// <summary>Hides every open undocked window but the one kept — when focus or the pointer
    /// goes to another window or to the editor.</summary>
    private Task HideTheUndockedButAsync(string? kept)
    {
        var others = UndockedOpen.Where(tool => tool.Name != kept).ToList();
        // When no other undocked window is open, nothing is arranged, so a click in the editor
        // does not queue a save.
        if (others.Count == 0) return Task.CompletedTask;

        // All of the others are hidden in one arrangement, which means one save.
        return ArrangeAsync(others.Aggregate(_arrangement!, (arranged, tool) => arranged.Hidden(tool.Name)));
    }

    /// <summary>Maximizing a docked window or bringing it back.</summary>
    private Task ToggleMaximizedAsync(string name)
    {
        // Only docked windows can be maximized. The request is ignored for undocked and floating
        // ones.
        if (PositionOf(name)!.Mode != ToolWindowMode.Docked) return Task.CompletedTask;
        return ArrangeAsync(_arrangement!.WithMaximized(MaximizedNow == name ? null : name));
    }

    /// <summary>Double-clicking a window’s header toggles its maximized state.</summary>
    private Task MaximizeByTheHeaderAsync(string name) => ToggleMaximizedAsync(name);

    private Task RestoreAsync(string name)
    {
        if (MaximizedNow != name) return Task.CompletedTask;
        return ArrangeAsync(_arrangement!.WithMaximized(null));
    }

    /// <summary>The maximize shortcut over a window toggles its maximized state.</summary>
    private Task PressAsync(string name, KeyboardEventArgs key)
    {
        if (!Keyboard.Maximizes(key)) return Task.CompletedTask;
        return ToggleMaximizedAsync(name);
    }

    /// <summary>The window’s options open on the window itself.</summary>
    private void OpenTheOptions(string name) =>
        _menu = (name, PopupOrigin.Beside(ToolWindow.OptionsIdOf(IdOf(name))));

    /// <summary>The window’s menu where it was right-clicked on its stripe button.</summary>
    private void OpenTheMenuAt(string name, MouseEventArgs pointer) =>
        _menu = (name, PopupOrigin.At(pointer.ClientX, pointer.ClientY));

    private void CloseTheMenu()
    {
        // Closing the menu returns focus to the window it belonged to.
        if (_menu is (var name, _)) _focusAfterRender = name;
        _menu = null;
    }

    /// <summary>Where a window can go: the sides, the windows it can split with, the modes,
    /// maximizing and hiding.</summary>
    private IReadOnlyList<PopupCell> MenuOf(string name)
    {
        var position = PositionOf(name)!;

        return
        [
            new PopupLine
            {
                Key = TheMove,
                Label = Text["MainWindowFrame_MoveTo"],
                Children = (
                [
                    ..from side in TheSides select new PopupLine
                    {
                        Key = TheMove + ":" + SideName(side),
                        Label = SideLabelOf(side),
                        Checked = position.Side == side,
                    },
                ]),
            },
            ..from other in SplitPartnersOf(name) select new PopupLine
            {
                Key = TheSplit + ":" + other.Name,
                Label = Text["MainWindowFrame_SplitWith", other.Title],
            },
            new PopupLine
            {
                Key = TheMode,
                Label = Text["MainWindowFrame_Mode"],
                Children = (
                [
                    ..from mode in TheModes select new PopupLine
                    {
                        // The mode keys are built from the enum's names, such as "mode:Floating",
                        // and ChooseAsync matches them the same way. The two must stay in step.
                        Key = FormattableString.Invariant($"{TheMode}:{mode}"),
                        Label = ModeLabelOf(mode),
                        Checked = position.Mode == mode,
                    },
                ]),
            },
            ..position.Mode == ToolWindowMode.Docked ? new PopupCell[]
            {
                new PopupLine
                {
                    Key = TheMaximize,
                    Label = MaximizedNow == name ? Text["MainWindowFrame_Restore"] : Text["MainWindowFrame_Maximize"],
                    Shortcut = new() { Key = "'", Command = true, Shift = true },
                },
            } : [],

            ..position.IsOpen ? new PopupCell[]
            {
                new PopupLine { Key = TheHide, Label = Text["MainWindowFrame_Hide"] },
            } : [],
        ];
    }

    /// <summary>The windows on the same side this one can be split with.</summary>
    private IEnumerable<MainWindowToolWindow> SplitPartnersOf(string name)
    {
        var position = PositionOf(name)!;
        // A window that already has a share in a split is offered only windows on its side that
        // are not part of a split as well.
        var splitting = position is { IsOpen: true, Mode: ToolWindowMode.Docked, Share: not null };

        return ButtonsOn(position.Side).Where(other => other.Name != name
            && (!splitting || PositionOf(other.Name) is not { IsOpen: true, Mode: ToolWindowMode.Docked, Share: not null }));
    }

    private string SideLabelOf(ToolWindowSide side) => side switch
    {
        ToolWindowSide.Left => Text["MainWindowFrame_MoveTo_Left"],
        ToolWindowSide.Right => Text["MainWindowFrame_MoveTo_Right"],
        _ => Text["MainWindowFrame_MoveTo_Bottom"],
    };

    private string? ModeLabelOf(ToolWindowMode mode) => mode switch
    {
        ToolWindowMode.Docked => Text["MainWindowFrame_Mode_Docked"],
        ToolWindowMode.Undocked => Text["MainWindowFrame_Mode_Undocked"],
        _ => Text["MainWindowFrame_Mode_Floating"],
    };

    /// <summary>What was chosen in the window’s menu, if the frame recognised the choice.</summary>
    private Task ChooseAsync(string name, string key)
    {
        _menu = null;
        // Whatever was chosen, focus returns to the window after render.
        _focusAfterRender = name;
        var arrangement = _arrangement!;

        if (TheSides.Where(each => key == TheMove + ":" + SideName(each)).Select(each => (ToolWindowSide?)each).FirstOrDefault() is { } side)
        {
            return PositionOf(name)!.Side == side
                ? Task.CompletedTask
                : ArrangeAsync(arrangement.WithMaximized(null).MovedTo(name, side, ButtonsOn(side).Count));
        }
        if (key.StartsWith(TheSplit + ":", StringComparison.Ordinal))
            return ArrangeAsync(arrangement.WithMaximized(null).SplitWith(key[(TheSplit.Length + 1)..], name));
        if (TheModes.Where(each => key == $"{TheMode}:{each}").Select(each => (ToolWindowMode?)each).FirstOrDefault() is { } mode)
        {
            return ArrangeAsync(InMode(arrangement, name, mode));
        }

        return key switch
        {
            TheMaximize => ToggleMaximizedAsync(name),
            TheHide => ArrangeAsync(Unmaximized(name).Hidden(name)),
            _ => Task.CompletedTask,
        };
    }

    /// <summary>The mode, with the window placed somewhere it can be seen on the way.</summary>
    private WindowArrangement InMode(WindowArrangement arrangement, string name, ToolWindowMode mode)
    {
        var (width, height) = ThePanes;

        // A window turned floating keeps its last floating bounds, or is centred if it has none,
        // so that it lands in view.
        return mode == ToolWindowMode.Floating
            ? arrangement.FloatingAt(name, PositionOf(name)!.Bounds ?? ToolWindowBounds.CentredIn(width, height), width, height)
            : arrangement.InMode(name, mode);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "main-window");
        builder.AddAttribute(2, "id", WindowId);

        builder.OpenComponent<MainToolbar>(3);
        builder.AddComponentParameter(4, "Color", Color);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(toolbar => toolbar.AddContent(0, ToolbarStart)));
        builder.AddComponentParameter(6, "End", (RenderFragment)RenderToolbarEnd);
        builder.CloseComponent();

        builder.AddContent(7, Banner);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "main-window-body");
        if (_arrangement is not null)
        {
            builder.OpenComponent<VerticalStripe>(10);
            builder.AddComponentParameter(11, "Label", Text["MainWindowFrame_Stripe"].Value);
            builder.AddComponentParameter(12, "ChildContent", ButtonsAlong(ToolWindowSide.Left));
            builder.AddComponentParameter(13, "Bottom", ButtonsAlong(ToolWindowSide.Bottom));
            builder.CloseComponent();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "main-window-panes");
            builder.AddAttribute(16, "style", PanesStyle);

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "main-window-top");
            builder.AddAttribute(19, "style", TopStyle);
            // This element is hidden when a bottom window is maximized, because the top row then
            // has nothing to show.
            builder.AddAttribute(20, "hidden", IsTheTopHidden);
            builder.AddContent(21, SideOf(ToolWindowSide.Left));
            builder.AddContent(22, GripOf(ToolWindowSide.Left));

            builder.OpenElement(23, "main");
            builder.AddAttribute(24, "class", "main-window-centre");
            builder.AddAttribute(25, "hidden", MaximizedNow is not null);
            // Focus or a pointer press in the editor hides every undocked window.
            builder.AddAttribute(26, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => HideTheUndockedButAsync(null)));
            builder.AddAttribute(27, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, () => HideTheUndockedButAsync(null)));
            builder.AddContent(28, Editor(_arrangement));
            builder.CloseElement();

            builder.AddContent(29, SideOf(ToolWindowSide.Right));
            builder.AddContent(30, GripOf(ToolWindowSide.Right));
            builder.CloseElement();

            builder.AddContent(31, SideOf(ToolWindowSide.Bottom));
            builder.AddContent(32, GripOf(ToolWindowSide.Bottom));

            foreach (var tool in UndockedOpen)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "main-window-undocked main-window-undocked-" + SideName(PositionOf(tool.Name)!.Side));
                builder.AddAttribute(35, "style", UndockedStyle(tool.Name));
                builder.AddAttribute(36, "hidden", MaximizedNow is not null);
                // Every undocked wrapper shares the same sequence numbers, so the key tells the
                // diff which window is which. Without it, one window's state could pass to another
                // when the list changes.
                builder.SetKey(tool.Name);
                builder.AddContent(37, WindowOf(tool));
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "main-window-floating");
            foreach (var tool in FloatingOpen)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "main-window-floater");
                // The key keeps each floating window's component, and with it any drag in
                // progress, attached to the right tool.
                builder.SetKey(tool.Name);
                builder.OpenComponent<FloatingToolWindow>(42);
                builder.AddComponentParameter(43, "Bounds", FloatingBoundsOf(tool.Name));
                builder.AddComponentParameter(44, "Hidden", MaximizedNow is not null);
                builder.AddComponentParameter(45, "OnPlace", EventCallback.Factory.Create<FloatingBounds>(this, bounds => PlaceAsync(tool.Name, bounds)));
                builder.AddComponentParameter(46, "OnAreaResize", EventCallback.Factory.Create<AreaSize>(this, area => Measure(area)));
                builder.AddComponentParameter(47, "ChildContent", WindowOf(tool));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            var right = ButtonsOn(ToolWindowSide.Right);
            // The right stripe is drawn only when a window sits on the right. The left stripe is
            // always drawn, carrying both left and bottom buttons.
            if (right.Count > 0)
            {
                builder.OpenComponent<VerticalStripe>(48);
                builder.AddComponentParameter(49, "Label", Text["MainWindowFrame_StripeRight"].Value);
                builder.AddComponentParameter(50, "Side", StripeSide.Right);
                builder.AddComponentParameter(51, "ChildContent", (RenderFragment)(stripe =>
                {
                    foreach (var tool in right)
                        stripe.AddContent(0, ButtonOf(tool));
                }));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        builder.AddContent(52, StatusBar);

        // A menu whose window is no longer offered is not drawn.
        if (_menu is (var menuName, var origin) && Find(menuName) is { } owner)
        {
            builder.OpenComponent<Popup>(53);
            builder.AddComponentParameter(54, "Cells", MenuOf(menuName));
            builder.AddComponentParameter(55, "Label", Text["MainWindowFrame_Menu", owner.Title].Value);
            builder.AddComponentParameter(56, "Origin", origin);
            builder.AddComponentParameter(57, "OnChoose", EventCallback.Factory.Create<string>(this, key => ChooseAsync(menuName, key)));
            builder.AddComponentParameter(58, "OnClose", EventCallback.Factory.Create(this, CloseTheMenu));
            builder.CloseComponent();
        }

        builder.AddContent(59, ChildContent);
        builder.CloseElement();
    }

    // The toolbar’s end: the editor’s buttons, the account menu and the settings menu.
    private void RenderToolbarEnd(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ToolbarEnd);

        builder.OpenComponent<AccountMenu>(1);
        builder.AddComponentParameter(2, "OnSignOut", EventCallback.Factory.Create(this, OnSignOut));
        builder.AddComponentParameter(3, "OnLeaveNonCommercial", EventCallback.Factory.Create(this, OnLeaveNonCommercial));
        builder.CloseComponent();

        builder.OpenComponent<SettingsMenu>(4);
        builder.AddComponentParameter(5, "InHeader", true);
        builder.AddComponentParameter(6, "Product", Product);
        builder.AddComponentParameter(7, "Initials", Initials);
        builder.AddComponentParameter(12, "Logo", Logo);
        builder.AddComponentParameter(8, "Color", BrandColor);
        builder.AddComponentParameter(9, "Version", Version);
        builder.AddComponentParameter(10, "Notices", Notices);
        builder.AddComponentParameter(11, "Facts", Facts);
        builder.CloseComponent();
    }

    // A tool window, wherever it is shown.
    private RenderFragment WindowOf(MainWindowToolWindow tool) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "main-window-tool");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, key => PressAsync(tool.Name, key)));
        // Focus or a press inside a window hides the other undocked windows but leaves this one
        // open.
        builder.AddAttribute(3, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => HideTheUndockedButAsync(tool.Name)));
        builder.AddAttribute(4, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, () => HideTheUndockedButAsync(tool.Name)));
        builder.SetKey(tool.Name);

        builder.OpenComponent<ToolWindow>(5);
        builder.AddComponentParameter(6, "Id", IdOf(tool.Name));
        // A null share lets the window size itself within its stack.
        builder.AddComponentParameter(7, "Size", ShareOf(tool.Name));
        builder.AddComponentParameter(8, "Title", tool.Title);
        builder.AddComponentParameter(9, "Placement", PlacementOf(tool.Name));
        builder.AddComponentParameter(10, "Hidden", IsHiddenByTheMaximized(tool.Name));
        builder.AddComponentParameter(11, "ScrollsItself", tool.ScrollsItself);
        builder.AddComponentParameter(12, "Tabs", tool.Tabs);
        builder.AddComponentParameter(13, "Actions", tool.Actions);
        builder.AddComponentParameter(14, "OnOptions", EventCallback.Factory.Create(this, () => OpenTheOptions(tool.Name)));
        builder.AddComponentParameter(15, "OnHide", EventCallback.Factory.Create(this, () => HideAsync(tool.Name)));
        builder.AddComponentParameter(16, "OnHeaderDoubleClick", EventCallback.Factory.Create(this, () => MaximizeByTheHeaderAsync(tool.Name)));
        builder.AddComponentParameter(17, "OnEscape", EventCallback.Factory.Create(this, () => RestoreAsync(tool.Name)));
        builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, tool.Content)));
        // The captured reference is what OnAfterRenderAsync and FocusStripeButtonAsync use to move
        // focus.
        builder.AddComponentReferenceCapture(19, window => _windows[tool.Name] = (ToolWindow)window);
        builder.CloseComponent();

        builder.CloseElement();
    };

    // The open docked windows of a side, stacked.
    private RenderFragment SideOf(ToolWindowSide side) => builder =>
    {
        var docked = DockedOpenOn(side);
        // A side with no open docked windows renders nothing, and its id is then absent from the
        // page.
        if (docked.Count == 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", SideId(side));
        builder.AddAttribute(2, "class", "main-window-side main-window-side-" + SideName(side) + " " + (IsMaximizedOn(side) ? "main-window-side-maximized" : null));
        builder.AddAttribute(3, "style", SideStyle(side));
        builder.AddAttribute(4, "hidden", IsHiddenBySide(side));

        builder.OpenComponent<ToolWindowStack<MainWindowToolWindow>>(5);
        builder.AddComponentParameter(6, "Items", docked);
        builder.AddComponentParameter(7, "Orientation", side == ToolWindowSide.Bottom ? SplitterOrientation.Vertical : SplitterOrientation.Horizontal);
        builder.AddComponentParameter(8, "Shares", SharesOn(side));
        builder.AddComponentParameter(9, "Limits", SplitsOn(side));
        builder.AddComponentParameter(10, "IdOf", (Func<MainWindowToolWindow, string>)(tool => IdOf(tool.Name)));
        builder.AddComponentParameter(11, "LabelOf", (Func<MainWindowToolWindow, MainWindowToolWindow, string>)((first, second) =>
            Text["MainWindowFrame_ResizeSplit", first.Title, second.Title].Value));
        builder.AddComponentParameter(12, "Variable", ToolWindowSize);
        builder.AddComponentParameter(13, "Hidden", MaximizedNow is not null);
        builder.AddComponentParameter(14, "OnResize", EventCallback.Factory.Create<ItemResized<MainWindowToolWindow>>(this, resized => ResizeTheShare(side, resized)));
        builder.AddComponentParameter(15, "OnAreaResize", EventCallback.Factory.Create<int>(this, length => TakeTheLength(side, length)));
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment<MainWindowToolWindow>)WindowOf);
        builder.CloseComponent();

        builder.CloseElement();
    };

    // The grip that resizes a side.
    private RenderFragment GripOf(ToolWindowSide side) => builder =>
    {
        builder.OpenComponent<Splitter>(0);
        builder.AddComponentParameter(1, "Orientation", side == ToolWindowSide.Bottom ? SplitterOrientation.Horizontal : SplitterOrientation.Vertical);
        builder.AddComponentParameter(2, "Side", side == ToolWindowSide.Left ? SplitterSide.Start : SplitterSide.End);
        // The grip is hidden while its side has nothing docked, and while any window is maximized.
        builder.AddComponentParameter(3, "Hidden", DockedOpenOn(side).Count == 0 || MaximizedNow is not null);
        builder.AddComponentParameter(4, "Size", SizeOn(side));
        builder.AddComponentParameter(5, "Limits", SplitterLimitsOn(side));
        builder.AddComponentParameter(6, "Controls", SideId(side));
        builder.AddComponentParameter(7, "Variable", ToolWindowSize);
        builder.AddComponentParameter(8, "Label", ResizeLabelOf(side));
        builder.AddComponentParameter(9, "OnResize", EventCallback.Factory.Create<int>(this, size => ResizeAsync(side, size)));
        builder.AddComponentParameter(10, "OnAreaResize", EventCallback.Factory.Create<int>(this, area => Measure(side, area)));
        builder.CloseComponent();
    };

    // The stripe buttons of a side.
    private RenderFragment ButtonsAlong(ToolWindowSide side) => builder =>
    {
        foreach (var tool in ButtonsOn(side))
            builder.AddContent(0, ButtonOf(tool));
    };

    // A window’s stripe button.
    private RenderFragment ButtonOf(MainWindowToolWindow tool) => builder =>
    {
        builder.OpenComponent<StripeButton>(0);
        builder.AddComponentParameter(1, "Icon", tool.Icon);
        builder.AddComponentParameter(2, "Label", tool.Title);
        builder.AddComponentParameter(3, "Selected", IsOpen(tool.Name));
        builder.AddComponentParameter(4, "TooltipPlacement", PositionOf(tool.Name)!.Side == ToolWindowSide.Right ? TooltipPlacement.Left : TooltipPlacement.Right);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => ToggleAsync(tool.Name)));
        builder.AddComponentParameter(6, "OnMenu", EventCallback.Factory.Create<MouseEventArgs>(this, pointer => OpenTheMenuAt(tool.Name, pointer)));
        builder.SetKey(tool.Name);
        // The reference is overwritten on each render, so it always points at the latest instance
        // for that name.
        builder.AddComponentReferenceCapture(7, button => _buttons[tool.Name] = (StripeButton)button);
        builder.CloseComponent();
    };

    // The sides and modes offered in the menu, in order.
    private static readonly IReadOnlyList<ToolWindowSide> TheSides = [ToolWindowSide.Left, ToolWindowSide.Right, ToolWindowSide.Bottom];
    private static readonly IReadOnlyList<ToolWindowMode> TheModes = [ToolWindowMode.Docked, ToolWindowMode.Undocked, ToolWindowMode.Floating];

    // Caps on how far the sides may grow, leaving the editor room.
    private static readonly string TopStyle =
        "--tool-window-max-width: max(180px, min(50%, 100% - 480px))";

    /// <summary>
    /// The bottom side's height leaves at least 200 px above it, but is never below 120 px. At 700
    /// px the cap is 500. At 250 px, 50 gives way to 120.
    /// </summary>
    private static readonly string PanesStyle =
        "--tool-window-max-height: max(120px, 100% - 200px)";
}
