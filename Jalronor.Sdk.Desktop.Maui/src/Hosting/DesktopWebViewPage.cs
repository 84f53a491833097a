using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Controls;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Hosts the Blazor root component inside a hybrid <see cref="BlazorWebView"/>.
/// </summary>
internal sealed class DesktopWebViewPage : ContentPage
{
    /// <summary>
    /// The hosted Web application page within the package.
    /// </summary>
    private const string HostPage = "wwwroot/index.html";

    /// <summary>
    /// The element of the Web application page the component is mounted into.
    /// </summary>
    private const string RootSelector = "#app";

    /// <summary>
    /// The hosted view.
    /// </summary>
    private readonly BlazorWebView _view = new()
    {
        HostPage = HostPage,
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="DesktopWebViewPage"/> class.
    /// </summary>
    /// <param name="root">Designates the root component.</param>
    public DesktopWebViewPage(DesktopRootComponent root)
    {
        // The selector must match an element in the host page, or the component has nowhere to
        // mount.
        _view.RootComponents.Add(new RootComponent
        {
            Selector = RootSelector,
            ComponentType = root.Type,
        });

        // Focus is taken only after placement, because the view cannot be focused before it is in
        // a window.
        _view.Loaded += Placed;

        Content = _view;
    }

    /// <summary>
    /// Takes the focus once the view is placed, and again once the window is activated.
    /// </summary>
    /// <remarks>
    /// A hybrid view placed in a desktop window starts out <i>not</i> focusable, so without this
    /// no input, including a shortcut, ever reaches the application.
    /// </remarks>
    private void Placed(object? sender, EventArgs e)
    {
        // Detached first so the focus logic runs once, even if the view is loaded again.
        _view.Loaded -= Placed;

        _view.Focus();

        // Without a window at this point, no focus is reclaimed on activation.
        if (_view.Window is { } window)
        {
            window.Activated += Activated;
        }
    }

    /// <summary>
    /// Reclaims the focus on the first activation of the window.
    /// </summary>
    private void Activated(object? sender, EventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Window window)
        {
            // Detached so only the first activation reclaims focus.
            window.Activated -= Activated;
        }

        _view.Focus();
    }
}
