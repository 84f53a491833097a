using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.Screens.Account;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Reflection;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

/// <summary>
/// The entire desktop screen of a desktop consumer: the shared gate that
/// decides what the user sees, the product's own routes, the settings dialog
/// opened from anywhere through <see cref="SettingsOpening"/>, and the global
/// keyboard shortcut that opens it.
/// </summary>
/// <remarks>
/// The shortcut lives here rather than in each window, so it works on every
/// screen without being written on any of them. The page reports the key while
/// it has the focus and C# decides; it is a decision about the whole screen,
/// not about one component.
/// </remarks>
public sealed class DesktopApp : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The path of the module imported on first render; it exports listen, stop and apply, which
    /// this screen calls by name.
    /// </summary>
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Screens/App/DesktopApp.razor.js";

    [Parameter, EditorRequired] public required string Product { get; set; }
    [Parameter] public RenderFragment Brand { get; set; }
    [Parameter, EditorRequired] public required Assembly AppAssembly { get; set; }

    /// <summary>
    /// The settings body of a dialog this screen does not have to know about,
    /// which an application provides for where it adds pages. It fills the
    /// frame the screen would have opened itself: the bar that closes it, the
    /// focus inside and the way back out.
    /// </summary>
    /// <remarks>
    /// It is a <i>function</i>, not a piece of markup, because the pieces the
    /// screen builds are not the application's to hold: its close is written
    /// here and could not be written anywhere else, so the screen asks for the
    /// body and hands it the one the frame should tear down with.
    /// </remarks>
    [Parameter] public RenderFragment<EventCallback> SettingsPages { get; set; }

    /// <summary>
    /// Receives the step the keyboard service reads from a key; it is raised only when the step is
    /// non-zero, and whether it has a handler is told to the script once, on first render.
    /// </summary>
    [Parameter] public EventCallback<int> OnTabStep { get; set; }

    [Inject] private SettingsOpening Settings { get; set; } = null!;
    [Inject] private DesktopSettingsState State { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private Sdk.Ui.Keyboard Keyboard { get; set; } = null!;
    [Inject] private IJSRuntime Scripts { get; set; } = null!;

    private IJSObjectReference _module;
    private DotNetObjectReference<DesktopApp> _self;

    /// <summary>
    /// The classes the page has been given, so the script is not asked again
    /// for a root it already carries them.
    /// </summary>
    private string[] _applied;

    private bool _disposed;

    /// <summary>
    /// Called from the page script under the name "Press"; the name must match what the script
    /// invokes on the reference passed to listen.
    /// </summary>
    [JSInvokable("Press")]
    public async Task PressAsync(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key);

        // The settings shortcut wins over tab stepping: a key that opens the settings never also
        // moves between tabs.
        if (Keyboard.OpensTheSettings(key))
        {
            // Through the service rather than the screen: this key is caught
            // while a field has the focus, and <see cref="SettingsOpening"/>
            // says what "open" means depending on whether it opens the frame
            // or asks the application to.
            await InvokeAsync(Settings.Open);
            return;
        }

        // When the key moves the focus along the sidebar, after the shell has
        // turned it into the move. Only when something will take it: handing
        // the window "tab" on every keystroke of a table cell the frame does
        // not own would be noise for no gesture.
        if (OnTabStep.HasDelegate)
        {
            var step = Keyboard.TabStep(key);
            if (step != 0)
                await InvokeAsync(() => OnTabStep.InvokeAsync(step));
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Set before any await, so an import still in flight in OnAfterRenderAsync sees it and
        // disposes the module instead of keeping it.
        _disposed = true;
        Settings.Changed -= Repaint;
        State.Changed -= Repaint;

        if (_module is not null)
        {
            try
            {
                // Stop before disposing the module, so the page no longer calls Press on a
                // reference that is about to be released.
                await _module.InvokeVoidAsync("stop");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { } // The circuit is already gone; so is what was attached.
        }

        // Disposed last, after the script has been told to stop; it is null when the screen went
        // before the first render finished.
        _self?.Dispose();
    }

    protected sealed override void OnInitialized()
    {
        Settings.Changed += Repaint;
        State.Changed += Repaint;
    }

    protected sealed override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Everything below needs the page script, which exists only after the first render, and
        // must run once.
        if (!firstRender) return;

        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);

        // The screen may have gone while the module was being imported.
        if (_disposed)
        {
            await module.DisposeAsync();
            return;
        }

        _module = module;
        _self = DotNetObjectReference.Create(this);
        await _module.InvokeVoidAsync("listen", _self, OnTabStep.HasDelegate);

        // Loaded once, here, so what a remembered choice puts on the page is
        // not written again every time a window of the desktop is opened.
        await Dispatcher.QueryAsync(new GetDesktopSettings());
        await PutOnThePageAsync();
    }

    /// <summary>
    /// Splits the class string into single names, dropping empty entries, so doubled or trailing
    /// spaces never give an empty class.
    /// </summary>
    private static string[] ClassesOf(DesktopSettings settings) =>
        ThemeClasses.For(AppearanceOf(settings.Theme), DensityOf(settings.Density))
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// What each choice of the desktop settings means to Ui: kept apart so
    /// <see cref="DesktopSettings"/> carries no type of the UI SDK.
    /// </summary>
    private static ThemeAppearance AppearanceOf(DesktopTheme theme) => theme switch
    {
        DesktopTheme.Dark => ThemeAppearance.Dark,
        DesktopTheme.Light => ThemeAppearance.Light,
        DesktopTheme.LightWithLightHeader => ThemeAppearance.LightWithLightHeader,
        _ => ThemeAppearance.System,
    };

    /// <summary>
    /// Comfortable and any unknown density both map to Comfortable; only Compact changes the page.
    /// </summary>
    private static ThemeDensity DensityOf(DesktopDensity density) => density switch
    {
        DesktopDensity.Compact => ThemeDensity.Compact,
        DesktopDensity.Comfortable => ThemeDensity.Comfortable,
        _ => ThemeDensity.Comfortable,
    };

    /// <summary>
    /// Puts the current classes on the page unless they are the ones already
    /// there and the screen is still on it.
    /// </summary>
    private async Task PutOnThePageAsync()
    {
        var classes = ClassesOf(State.Current);
        // Skipped before the module exists or after disposal; an unchanged set is also skipped,
        // compared element by element in order, so the same classes in another order are sent
        // again.
        if (_module is null || _disposed
            || _applied is not null && _applied.AsSpan().SequenceEqual(classes)) return;
        // Recorded before the call, so a disconnect during apply still leaves the set counted as
        // applied.
        _applied = classes;

        try
        {
            // One argument, the array: a string[] passed as params would be spread into many.
            await _module.InvokeVoidAsync("apply", (object)classes);
        }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// When the application is this SDK's own assembly it is not added again as an additional
    /// assembly, so its routes are not scanned twice.
    /// </summary>
    private Assembly[] TheRoutesOfTheSdk =>
        AppAssembly == typeof(DesktopApp).Assembly
            ? Array.Empty<Assembly>()
            : new[] { typeof(DesktopApp).Assembly };

    private void Routes(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), AppAssembly);
        builder.AddComponentParameter(2, nameof(Router.AdditionalAssemblies), TheRoutesOfTheSdk);
        builder.AddComponentParameter(3, nameof(Router.NotFoundPage), typeof(NotFoundScreen));
        builder.AddComponentParameter(4, nameof(Router.Found), Found);
        builder.CloseComponent();
    }

    /// <summary>
    /// Focus moves to the first h1 after each navigation, which NotFoundScreen provides.
    /// </summary>
    private static RenderFragment<RouteData> Found => route => builder =>
    {
        builder.OpenComponent<RouteView>(9);
        builder.AddComponentParameter(10, nameof(RouteView.RouteData), route);
        builder.CloseComponent();
        builder.OpenComponent<FocusOnNavigate>(12);
        builder.AddComponentParameter(13, nameof(FocusOnNavigate.RouteData), route);
        builder.AddComponentParameter(14, nameof(FocusOnNavigate.Selector), "h1");
        builder.CloseComponent();
    };

    protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AccountGate>(0);
        builder.AddComponentParameter(1, "Product", Product);
        builder.AddComponentParameter(2, "Brand", Brand);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, Routes)));
        builder.CloseComponent();

        // An application's own settings body replaces the built-in dialog; either way both get the
        // same close, Settings.Close.
        if (Settings.IsOpen)
        {
            if (SettingsPages is not null)
            {
                builder.AddContent(5, SettingsPages(CloseTheSettings));
            }
            else
            {
                builder.OpenComponent<SettingsDialog>(6);
                builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, CloseTheSettings));
                builder.CloseComponent();
            }
        }
    }

    private EventCallback CloseTheSettings => EventCallback.Factory.Create(this, Settings.Close);

    /// <summary>
    /// Raised from a service event that may fire off the renderer's thread, hence InvokeAsync.
    /// </summary>
    private void Repaint() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Overload used for State.Changed: it repaints the page classes, not the component, and reads
    /// State.Current rather than the argument.
    /// </summary>
    private void Repaint(DesktopSettings settings) => InvokeAsync(PutOnThePageAsync);
}
