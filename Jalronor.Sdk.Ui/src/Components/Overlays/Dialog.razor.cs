using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>
/// A modal dialog with a title, content and an optional footer. Escape cancels. When a <see cref="SizeKey"/> is set the
/// user can resize the dialog with grips or the keyboard, and the size is kept.
/// </summary>
public sealed class Dialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// How far one Alt+Shift+arrow press resizes the dialog, in CSS pixels.
    /// </summary>
    public const int Step = 16;

    /// <summary>
    /// Imported once, on the first render after the kept size has been read.
    /// </summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Ui/Components/Overlays/Dialog.razor.js";

    /// <summary>
    /// The Guid makes the panel id and the title id unique to each dialog, so aria-labelledby
    /// points at this dialog's own title.
    /// </summary>
    private readonly string _id = $"dialog-{Guid.NewGuid():N}";
    private ElementReference _panel;
    private IJSObjectReference? _module;
    private DotNetObjectReference<Dialog>? _self;
    private ElementReference? _attached;
    /// <summary>
    /// The minimum size last passed to the controller, so that a change the host makes to it is passed on.
    /// </summary>
    private (int Width, int Height) _least;
    /// <summary>
    /// The window size the controller last measured, which the panel's size is fitted to.
    /// </summary>
    private (int Width, int Height)? _window;
    private DialogSize? _size;
    /// <summary>
    /// Starts true and is false only while the kept size is read, so the panel is hidden and the
    /// controller is not attached until the dialog can appear at the size the user left it.
    /// </summary>
    private bool _ready = true;
    private bool _held;
    private bool _disposed;

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>The action buttons at the end of the footer.</summary>
    [Parameter] public RenderFragment? Buttons { get; set; }

    [Parameter] public RenderFragment? FooterStart { get; set; }

    [Parameter] public string? Width { get; set; }

    [Parameter] public bool Sectioned { get; set; }

    [Parameter] public bool Busy { get; set; }

    [Parameter] public EventCallback OnHelp { get; set; }

    [Parameter] public EventCallback OnSubmit { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    [Parameter] public bool CancelledByAClickOutside { get; set; }

    [Parameter] public EventCallback OnHeld { get; set; }

    /// <summary>
    /// The key under which the user's size is kept in <c>IDialogSizes</c>; when set, the dialog can be resized.
    /// </summary>
    [Parameter] public string? SizeKey { get; set; }

    [Parameter] public int MinimumWidth { get; set; }

    [Parameter] public int MinimumHeight { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    [Inject]
    private IDialogSizes Sizes { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Dialog> Text { get; set; } = null!;

    /// <summary>
    /// A key of only white space counts as no key.
    /// </summary>
    private bool Resizable => !string.IsNullOrWhiteSpace(SizeKey);
    /// <summary>
    /// Busy alone makes a footer, so the loader shows even with no buttons.
    /// </summary>
    private bool HasAFooter => Buttons is not null || FooterStart is not null || OnHelp.HasDelegate || Busy;
    private string TitleId => _id + "-title";

    private string Classes => string.Join(' ', new[]
    {
        "dialog",
        Sectioned ? "dialog-sectioned" : null,
        Resizable ? "dialog-resizable" : null,
    }.OfType<string>());

    /// <summary>
    /// Fitted on every read, so a window measured later or a changed minimum is applied to the
    /// shown size without rewriting the kept one.
    /// </summary>
    private DialogSize? Shown => _size is { } size ? Fitted(size) : null;

    private string? Style
    {
        get
        {
            var settings = new List<string>();

            if (Resizable)
            {
                // Invariant formatting writes the numbers the CSS way whatever the current
                // culture.
                settings.Add(FormattableString.Invariant($"--dialog-minimum-width: {MinimumWidth}px; --dialog-minimum-height: {MinimumHeight}px"));
            }

            if (Shown is { } fitted)
            {
                settings.Add(FormattableString.Invariant($"width: {fitted.Width}px; height: {fitted.Height}px"));
            }
            else if (Width is not null)
            {
                // The host's width is passed as written and applies only when there is no kept
                // size.
                settings.Add($"width: {Width}");
            }

            if (!_ready)
            {
                settings.Add("visibility: hidden");
            }

            // A null value leaves the style attribute off the element.
            return settings.Count == 0 ? null : string.Join("; ", settings);
        }
    }

    /// <summary>
    /// Called by the controller to submit the dialog.
    /// </summary>
    [JSInvokable("Submit")]
    public Task SubmitAsync() => InvokeAsync(() => OnSubmit.InvokeAsync());

    /// <summary>
    /// Called by the controller when the user has resized the panel with a grip.
    /// </summary>
    [JSInvokable("Resized")]
    public Task ResizedAsync(int width, int height) => InvokeAsync(
        () => ResizeAsync(new DialogSize() { Width = width, Height = height }));

    /// <summary>
    /// Called by the controller with the window size it measured, so the kept size is fitted to it.
    /// </summary>
    [JSInvokable("WindowMeasured")]
    public Task WindowMeasuredAsync(int width, int height) => InvokeAsync(() =>
    {
        // Drawn again so the shown size is fitted to the new window; the kept size is not
        // rewritten.
        _window = (width, height);
        StateHasChanged();
    });

    public async ValueTask DisposeAsync()
    {
        // Set first, so a render still awaiting the module import disposes that module instead of
        // keeping it.
        _disposed = true;

        // A lost connection leaves nothing on the page to clean up, so JSDisconnectedException is
        // swallowed; the finally block still releases the references.
        try
        {
            if (_module is not null)
            {
                if (_attached is { } panel)
                {
                    // The grips are taken off and the hold released while the module is still
                    // live; the module itself is disposed last.
                    await _module.InvokeVoidAsync("detach", panel);
                }

                if (_held)
                {
                    await _module.InvokeVoidAsync("release", _id);
                }

                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }
        finally
        {
            _module = null;
            _self?.Dispose();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        if (!Resizable)
        {
            return;
        }

        _ready = false;

        try
        {
            _size = await Sizes.ReadAsync(SizeKey!);
        }
        finally
        {
            // Restored in finally, so a failed read still shows the dialog and lets it attach; the
            // exception still propagates.
            _ready = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A render during the size read is skipped; the render that follows the read does this
        // work.
        if (!_ready || _disposed)
        {
            return;
        }

        if (_module is null)
        {
            var module = await Script.InvokeAsync<IJSObjectReference>("import", TheModule);

            // The dialog was disposed while the import was awaited, and DisposeAsync found no
            // module to clean up.
            if (_disposed)
            {
                await module.DisposeAsync();

                return;
            }

            _module = module;
        }

        _self ??= DotNetObjectReference.Create(this);

        // The grips are kept in step on every render, before the first hold.
        await KeepTheGripsAsync(_module, _self);

        // The dialog may have been disposed while the grips were kept, and the module with it.
        if (!_held && !_disposed)
        {
            // Set before the await, so a render while the hold is pending does not hold the panel
            // twice; DisposeAsync releases the hold whenever this flag is set.
            _held = true;

            await _module.InvokeVoidAsync("hold", _panel, _id, _self, null);
            // Raised once, after the first hold.
            await OnHeld.InvokeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dialog-backdrop");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        // Key presses handled here stop at the backdrop and do not reach handlers on enclosing
        // elements.
        builder.AddEventStopPropagationAttribute(3, "onkeydown", true);

        if (CancelledByAClickOutside)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "dialog-scrim");
            builder.AddAttribute(7, "aria-hidden", "true");
            // The scrim is a sibling of the panel, so only a click beside the panel cancels.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.CloseElement();
        }

        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "id", _id);
        builder.AddAttribute(12, "class", Classes);
        builder.AddAttribute(13, "style", Style);
        builder.AddAttribute(14, "role", "dialog");
        builder.AddAttribute(15, "aria-modal", "true");
        builder.AddAttribute(16, "aria-labelledby", TitleId);
        builder.AddAttribute(17, "tabindex", "-1");
        builder.AddElementReferenceCapture(19, value => _panel = value);

        builder.OpenElement(20, "header");
        builder.AddAttribute(21, "class", "dialog-header");
        builder.OpenElement(23, "h2");
        builder.AddAttribute(24, "class", "dialog-title");
        builder.AddAttribute(25, "id", TitleId);
        builder.AddContent(27, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n        ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "dialog-content");
        builder.AddContent(32, ChildContent);
        builder.CloseElement();

        if (HasAFooter)
        {
            builder.OpenElement(33, "footer");
            builder.AddAttribute(34, "class", "dialog-footer");

            if (OnHelp.HasDelegate || FooterStart is not null)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "dialog-footer-start");

                if (OnHelp.HasDelegate)
                {
                    builder.OpenComponent<Help>(39);
                    builder.AddComponentParameter(40, "Label", Text["Dialog_Help"].Value);
                    builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, OnHelp));
                    builder.CloseComponent();
                }

                builder.AddContent(42, FooterStart);
                builder.CloseElement();
            }

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "dialog-footer-end");

            if (Busy)
            {
                builder.OpenComponent<Loader>(46);
                builder.CloseComponent();
            }

            builder.AddContent(47, Buttons);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Resizable)
        {
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "dialog-grip dialog-grip-e");
            builder.AddAttribute(50, "data-edge", "e");
            builder.AddAttribute(51, "role", "separator");
            builder.AddAttribute(52, "aria-orientation", "vertical");
            builder.AddAttribute(53, "aria-controls", _id);
            builder.AddAttribute(54, "aria-label", Text["Dialog_ResizeWidth"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n            ");

            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "dialog-grip dialog-grip-s");
            builder.AddAttribute(59, "data-edge", "s");
            builder.AddAttribute(60, "role", "separator");
            builder.AddAttribute(61, "aria-orientation", "horizontal");
            builder.AddAttribute(62, "aria-controls", _id);
            builder.AddAttribute(63, "aria-label", Text["Dialog_ResizeHeight"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n            ");

            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "dialog-grip dialog-grip-se");
            builder.AddAttribute(68, "data-edge", "se");
            builder.AddAttribute(69, "role", "separator");
            builder.AddAttribute(70, "aria-controls", _id);
            builder.AddAttribute(71, "aria-label", Text["Dialog_Resize"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Keeps the controller's grips on the panel that is on screen: they are taken off a panel no longer drawn and put on
    /// the one drawn now, and a changed minimum size is passed on.
    /// </summary>
    private async Task KeepTheGripsAsync(IJSObjectReference module, DotNetObjectReference<Dialog> self)
    {
        // Null when the dialog is not resizable, so removing SizeKey takes the grips off.
        ElementReference? drawn = Resizable ? _panel : null;

        // Compared by element id: a panel redrawn as a new element gets a new id, and the grips
        // move to it.
        if (drawn?.Id != _attached?.Id)
        {
            if (_attached is { } gone)
            {
                await module.InvokeVoidAsync("detach", gone);
            }

            _attached = drawn;

            if (drawn is not { } panel)
            {
                return;
            }

            // Attaching returns the window size the controller measured.
            _least = (MinimumWidth, MinimumHeight);

            // Only an answer of exactly two numbers is taken as the window; any other answer
            // leaves the last measured window in place.
            if (await module.InvokeAsync<int[]>("attach", panel, self, MinimumWidth, MinimumHeight, 90) is [var w, var h])
            {
                _window = (w, h);

                // A kept size is fitted again to the measured window.
                if (_size is not null)
                {
                    StateHasChanged();
                }
            }

            // Attach already received the current minimum, so no configure call is needed.
            return;
        }

        // The panel is the same, but the host may have changed its minimum size.
        if (_attached is { } element && (_least.Width != MinimumWidth || _least.Height != MinimumHeight))
        {
            _least = (MinimumWidth, MinimumHeight);

            await module.InvokeVoidAsync("configure", element, MinimumWidth, MinimumHeight);
        }
    }

    private async Task PressAsync(KeyboardEventArgs pressed)
    {
        if (pressed.Key == "Escape")
        {
            await OnCancel.InvokeAsync();

            return;
        }

        // Escape cancels with any modifiers, even when the dialog is not resizable; resizing needs
        // Alt+Shift with neither Ctrl nor Meta.
        if (!Resizable || !pressed.AltKey || !pressed.ShiftKey || pressed.CtrlKey || pressed.MetaKey)
        {
            return;
        }

        var (horizontal, vertical) = pressed.Key switch
        {
            "ArrowRight" => (Step, 0),
            "ArrowLeft" => (-Step, 0),
            "ArrowDown" => (0, Step),
            "ArrowUp" => (0, -Step),
            _ => (0, 0),
        };

        if (horizontal == 0 && vertical == 0)
        {
            return;
        }

        // Without a kept size, start from the size the panel is drawn at.
        var before = Shown ?? await DrawnAsync();

        // For example, a 640×480 panel with Alt+Shift+ArrowLeft asks for 624×480, which
        // ResizeAsync then fits to the minimum and the window.
        await ResizeAsync(new DialogSize() { Width = before.Width + horizontal, Height = before.Height + vertical });
    }

    /// <summary>
    /// The size the panel is drawn at, as the controller measures it; the minimum size when it cannot be measured.
    /// </summary>
    private async Task<DialogSize> DrawnAsync()
    {
        // Before the module is imported there is nothing to measure, and the minimum size is used.
        var measured = _module is null ? null : await _module.InvokeAsync<int[]>("measure", _panel);

        return measured is [var width, var height]
            ? new DialogSize() { Width = width, Height = height }
            : new DialogSize() { Width = MinimumWidth, Height = MinimumHeight };
    }

    private async Task ResizeAsync(DialogSize asked)
    {
        if (!Resizable)
        {
            return;
        }

        // Fitted before it is kept, so the store gets a size within the minimum and the window
        // known now.
        _size = Fitted(asked);

        // Drawn before the size is stored, so the panel follows the user without waiting on the
        // store.
        StateHasChanged();

        await Sizes.KeepAsync(SizeKey!, _size);
    }

    /// <summary>
    /// _window stays null until the controller has measured the window.
    /// </summary>
    private DialogSize Fitted(DialogSize size) => DialogSizing.Fitted(size, MinimumWidth, MinimumHeight, _window);
}
