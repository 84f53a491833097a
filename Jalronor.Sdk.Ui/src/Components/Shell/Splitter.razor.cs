using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>
/// A divider that resizes the panels it separates.
/// </summary>
public sealed partial class Splitter : IAsyncDisposable
{
    /// <summary>
    /// The keyboard step, in pixels.
    /// </summary>
    public const int Step = 16;

    /// <summary>
    /// Path of the isolated module that lives next to this component.
    /// </summary>
    private const string TheModule =
        "./_content/Jalronor.Sdk.Ui/Components/Shell/Splitter.razor.js";

    private ElementReference _element;
    private IJSObjectReference? _module;
    private DotNetObjectReference<Splitter>? _self;
    private SplitterOptions? _handed;

    /// <summary>
    /// The label of the splitter, read by assistive technology.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// The orientation.
    /// </summary>
    [Parameter]
    public SplitterOrientation Orientation { get; set; }

    /// <summary>
    /// The side of the area that resizes.
    /// </summary>
    [Parameter]
    public SplitterSide Side { get; set; }

    /// <summary>
    /// Whether the splitter is hidden.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>
    /// The size.
    /// </summary>
    [Parameter, EditorRequired]
    public required int Size { get; set; }

    /// <summary>
    /// The values the splitter takes.
    /// </summary>
    [Parameter, EditorRequired]
    public required SplitterLimits Limits { get; set; }

    /// <summary>
    /// The id of the area controlled.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Controls { get; set; }

    /// <summary>
    /// The CSS custom property sized to the area controlled.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Variable { get; set; }

    /// <summary>
    /// Called when the user has settled on a size.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnResize { get; set; }

    /// <summary>
    /// Called with the size of the area controlled.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnAreaResize { get; set; }

    [Inject]
    private IStringLocalizer<Splitter> Text { get; set; } =
        null!;

    [Inject]
    private IJSRuntime Scripts { get; set; } = null!;

    private bool IsHorizontal => Orientation == SplitterOrientation.Horizontal;

    private bool IsAfter => Side == SplitterSide.End;

    private string AriaOrientation =>
        IsHorizontal ? "horizontal" : "vertical";

    private string OrientationClass =>
        IsHorizontal ? "splitter-horizontal" : "splitter-vertical";

    private string SideClass => IsAfter ? "splitter-after" : "splitter-before";

    /// <summary>
    /// A new record on each read, so the value equality used in OnAfterRenderAsync decides whether
    /// the script needs an update.
    /// </summary>
    private SplitterOptions Options => new()
    {
        Orientation = AriaOrientation,
        Side = IsAfter ? "after" : "before",
        Controls = Controls,
        Variable = Variable,
        Size = Size,
        Minimum = Limits.Minimum,
        Maximum = Limits.Greatest
    };

    /// <summary>
    /// Called when the size has been dragged.
    /// </summary>
    /// <param name="size">The size.</param>
    [JSInvokable("Dragged")]
    public Task DraggedAsync(int size) =>
        OnResize.InvokeAsync(Limits.Clamp(size));

    /// <summary>
    /// Called when the size of the area controlled has been measured.
    /// </summary>
    /// <param name="size">The size.</param>
    [JSInvokable("AreaMeasured")]
    public Task AreaMeasuredAsync(int size) => size <= 0
        ? Task.CompletedTask
        : OnAreaResize.InvokeAsync(size);

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // The module only exists after the first render, and a broken circuit throws on interop;
        // either way the .NET reference is still released.
        try
        {
            if (_module is not null)
            {
                await _module.InvokeVoidAsync("detach", _element);
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }
        finally
        {
            _self?.Dispose();
        }
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var options = Options;

        if (firstRender)
        {
            _self = DotNetObjectReference.Create(this);

            _module = await Scripts.InvokeAsync<IJSObjectReference>(
                "import",
                TheModule);
            // Recorded before attach so the next render compares against what the script already
            // holds.
            _handed = options;

            await _module.InvokeVoidAsync(
                "attach",
                _element,
                _self,
                options);
            return;
        }

        // Skips the interop round trip when a render leaves the options unchanged.
        if (_module is not null && options != _handed)
        {
            _handed = options;
            await _module.InvokeVoidAsync("update", _element, options);
        }
    }

    private Task PressAsync(KeyboardEventArgs args)
    {
        // With the resizing area after the divider, moving the divider toward it shrinks the area,
        // so the step is negated. For example, with Size 200 and a vertical divider on the After
        // side, ArrowRight gives 184.
        var step = IsAfter ? -Step : Step;

        // Only the arrow keys along the orientation's axis resize; any other key yields null and
        // is ignored.
        int? size = args.Key switch
        {
            "ArrowRight" when !IsHorizontal => Size + step,
            "ArrowLeft" when !IsHorizontal => Size - step,
            "ArrowDown" when IsHorizontal => Size + step,
            "ArrowUp" when IsHorizontal => Size - step,
            "Home" => Limits.Minimum,
            "End" => Limits.Greatest,
            "Enter" => Limits.Default,
            _ => null
        };

        if (size is not { } value)
        {
            return Task.CompletedTask;
        }

        value = Limits.Clamp(value);

        // An unchanged clamped size, such as one already at a limit, raises no event, but Enter
        // always reports, so a reset to the default is always sent.
        return value == Size && args.Key != "Enter"
            ? Task.CompletedTask
            : OnResize.InvokeAsync(value);
    }

    private Task ResetAsync() =>
        OnResize.InvokeAsync(Limits.Clamp(Limits.Default));
}
