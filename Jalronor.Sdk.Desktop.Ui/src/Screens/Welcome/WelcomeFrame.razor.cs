using Jalronor.Sdk.Desktop.Ui.Components.Brand;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Welcome;

/// <summary>
/// The welcome surface: a menu rail with the product brand and
/// <see cref="Footer"/>, a toolbar of the search field and
/// <see cref="Actions"/>, and a body that shows a
/// <see cref="Loader"/> while <see cref="Loading"/> holds. The loader never
/// shows before <see cref="LoaderDelay"/> elapsed, stays at least
/// <see cref="LoaderMinimum"/> once shown, and leaves the body in place,
/// dimmed, when <see cref="Body"/> is set.
/// </summary>
/// <remarks>
/// <para>
/// The state is <c>IDLE -&gt; WAITING -&gt; SHOWN -&gt; IDLE</c>. A flip to
/// <see cref="Loading"/> parks the frame in <c>WAITING</c>: the loader shows
/// once <see cref="LoaderDelay"/> passes and stays for
/// <see cref="LoaderMinimum"/>. A flip back while <c>WAITING</c> lands in
/// <c>IDLE</c>, so the loader never appears. The delay and the grace run on
/// the injected <see cref="TimeProvider"/>.
/// </para>
/// <para>
/// The search field shows <see cref="Search"/> and reports edits through
/// <see cref="SearchChanged"/>.
/// </para>
/// </remarks>
public sealed class WelcomeFrame : ComponentBase, IDisposable
{
    /// <summary>
    /// How long the frame waits, after <see cref="Loading"/> turns on, before
    /// showing the loader.
    /// </summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// The least the loader stays once it is shown, counted from when it
    /// appeared.
    /// </summary>
    public static readonly TimeSpan LoaderMinimum = TimeSpan.FromMilliseconds(400);

    private const string Scope = "b-kwlmkrx4gj";

    private SearchField? _search;
    /// <summary>
    /// Replaced on every flip. Only the newest token may change _shown.
    /// </summary>
    private CancellationTokenSource? _timing;
    private bool _loading;
    private bool _shown;
    private bool _inPlace;
    /// <summary>
    /// Read only while _shown is true. It is the start point for the LoaderMinimum grace.
    /// </summary>
    private DateTimeOffset _shownAt;

    /// <summary>
    /// Gets the product name the brand cell reads.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>
    /// Gets the letters the product mark carries when it is not an image.
    /// </summary>
    [Parameter]
    public string? Initials { get; set; }

    /// <summary>
    /// Gets the address of the product mark's image, or <see langword="null"/>.
    /// </summary>
    [Parameter]
    public string? Logo { get; set; }

    /// <summary>
    /// Gets the version the brand's tooltip shows, or <see langword="null"/>.
    /// </summary>
    [Parameter]
    public string? Version { get; set; }

    /// <summary>
    /// Gets the color of the product mark.
    /// </summary>
    [Parameter]
    public ProjectColor BrandColor { get; set; } = ProjectColor.None;

    /// <summary>
    /// Gets the surface hung at the bottom of the menu rail.
    /// </summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>
    /// Gets the label and placeholder of the search field.
    /// </summary>
    [Parameter, EditorRequired]
    public required string SearchLabel { get; set; }

    /// <summary>
    /// Gets the search term the field holds, bound by
    /// <see cref="SearchChanged"/>.
    /// </summary>
    [Parameter]
    public string? Search { get; set; }

    /// <summary>
    /// Occurs when the search term changes.
    /// </summary>
    [Parameter]
    public EventCallback<string> SearchChanged { get; set; }

    /// <summary>
    /// Gets the toolbar actions.
    /// </summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Gets the body surface, dimmed while the loader shows. When it is
    /// <see langword="null"/>, the loader fills the body instead.
    /// </summary>
    [Parameter]
    public RenderFragment? Body { get; set; }

    /// <summary>
    /// Gets the surface rendered after the main area.
    /// </summary>
    [Parameter]
    public RenderFragment? Overlays { get; set; }

    /// <summary>
    /// Gets a value indicating whether the body's data is loading.
    /// </summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>
    /// Gets the sentence under the loader saying what is being read, or <see langword="null"/>.
    /// </summary>
    [Parameter]
    public string? LoadingText { get; set; }

    /// <summary>
    /// Gets a value indicating whether the body shows a failure, which is never dimmed as stale.
    /// </summary>
    [Parameter]
    public bool Failed { get; set; }

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    /// <summary>
    /// Gets a value indicating whether the body shows the loader in place.
    /// </summary>
    private bool LoaderInPlace => _shown && _inPlace;

    /// <summary>
    /// Gets a value indicating whether the body shows dimmed while loading.
    /// </summary>
    private bool Dimmed => _shown && !_inPlace && !Failed;

    /// <summary>
    /// Moves the keyboard to the search field.
    /// </summary>
    public ValueTask FocusSearchAsync()
        => _search?.FocusAsync() ?? ValueTask.CompletedTask;

    /// <inheritdoc />
    public void Dispose()
    {
        // Cancels pending timers so neither callback changes state or renders after disposal.
        _timing?.Cancel();
        _timing?.Dispose();
        _timing = null;
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Only a flip of Loading touches the timers. Other parameter updates, such as each search
        // keystroke, come through here too and must not restart the delay.
        if (Loading == _loading)
        {
            return;
        }

        _loading = Loading;

        // Cancels any pending show or hide so an older timer cannot change state after this flip.
        // A flip off while WAITING cancels the show here, which keeps the loader from ever
        // appearing.
        Restart();

        if (_loading)
        {
            // Idle waits the delay; shown is already up.
            if (!_shown)
            {
                _ = ShowAfterTheDelayAsync(_timing!.Token);
            }

            return;
        }

        if (_shown)
        {
            // Remaining grace is shown time plus LoaderMinimum minus now. Shown at 10.000 s and
            // turned off at 10.150 s leaves 250 ms. Shown 400 ms or more ago gives zero or less,
            // and the hide runs at once.
            var left = _shownAt + LoaderMinimum - Clock.GetUtcNow();
            _ = HideAfterAsync(left, _timing!.Token);
        }
    }

    private void Restart()
    {
        _timing?.Cancel();
        _timing?.Dispose();
        _timing = new CancellationTokenSource();
    }

    private async Task ShowAfterTheDelayAsync(CancellationToken cancellation)
    {
        try
        {
            await Task.Delay(LoaderDelay, Clock, cancellation);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await InvokeAsync(() =>
        {
            // Cancellation can land after the delay ends but before the dispatcher runs this, so
            // the token is checked again here.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _shown = true;
            // The mode is fixed when the loader appears. A Body that arrives or goes away while
            // shown changes nothing until the next show.
            _inPlace = Body is null;
            _shownAt = Clock.GetUtcNow();
            StateHasChanged();
        });
    }

    private async Task HideAfterAsync(TimeSpan left, CancellationToken cancellation)
    {
        // Skips the delay when the minimum has already passed.
        if (left > TimeSpan.Zero)
        {
            try
            {
                await Task.Delay(left, Clock, cancellation);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        await InvokeAsync(() =>
        {
            // Same late-cancellation check as the show path. Without it, a flip back on during
            // this gap would still hide the loader.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _shown = false;
            _inPlace = false;
            StateHasChanged();
        });
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the diff can match frames across renders.
        // The two body branches use distinct numbers for that reason.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "welcome");
        // Every element carries the scope attribute so the component's scoped styles match it.
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "aside");
        builder.AddAttribute(4, "class", "welcome-menu");
        builder.AddAttribute(5, Scope);
        builder.OpenComponent<ProductBrand>(6);
        builder.AddComponentParameter(7, "Name", Product);
        builder.AddComponentParameter(8, "Initials", Initials);
        builder.AddComponentParameter(47, "Logo", Logo);
        builder.AddComponentParameter(9, "Color", BrandColor);
        builder.AddComponentParameter(10, "Version", Version);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n        ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "welcome-menu-footer");
        builder.AddAttribute(14, Scope);
        builder.AddContent(15, Footer);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n\n    ");

        builder.OpenElement(17, "main");
        builder.AddAttribute(18, "class", "welcome-main");
        builder.AddAttribute(19, Scope);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "welcome-toolbar");
        builder.AddAttribute(22, Scope);
        builder.OpenComponent<SearchField>(23);
        builder.AddComponentParameter(24, "Variant", SearchFieldVariant.Toolbar);
        builder.AddComponentParameter(25, "Label", SearchLabel);
        builder.AddComponentParameter(26, "Placeholder", SearchLabel);
        builder.AddComponentParameter(27, "Value", Search);
        builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, SearchChanged));
        // _search stays null until the first render, so FocusSearchAsync does nothing before then.
        builder.AddComponentReferenceCapture(29, value => _search = (SearchField)value);
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n            ");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "welcome-actions");
        builder.AddAttribute(33, Scope);
        builder.AddContent(34, Actions);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n\n        ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "welcome-body " + (Dimmed ? "welcome-body-stale" : null) + (Failed ? " welcome-body-failed" : null));
        // A null value leaves the attribute out. The body is marked busy in both the in-place and
        // the dimmed mode.
        builder.AddAttribute(38, "aria-busy", _shown ? "true" : null);
        builder.AddAttribute(39, Scope);
        if (LoaderInPlace)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "welcome-loading");
            builder.AddAttribute(42, Scope);
            builder.OpenComponent<Loader>(43);
            builder.CloseComponent();
            if (LoadingText is not null)
            {
                builder.OpenElement(48, "p");
                builder.AddAttribute(49, "class", "welcome-loading-text");
                builder.AddAttribute(50, "role", "status");
                builder.AddAttribute(51, Scope);
                builder.AddContent(52, LoadingText);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(44, Body);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n\n    ");
        builder.AddContent(46, Overlays);
        builder.CloseElement();
    }
}
