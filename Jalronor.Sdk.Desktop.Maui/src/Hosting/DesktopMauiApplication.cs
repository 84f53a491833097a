/*
 * Builds the app's window around a Blazor WebView page. The window first gets its minimum and
 * maximum both set to the opening size, which fixes it at that size. CatalystWindowOpening.OpenAt
 * then receives a callback that lowers the limit to the smallest size and removes the upper limit.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

public sealed class DesktopMauiApplication : global::Microsoft.Maui.Controls.Application
{
    internal DesktopMauiApplication(IServiceProvider services, DesktopWindowOptions window, DesktopRootComponent root)
    {
        _services = services;
        _window = window;
        _root = root;
    }

    protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState? activationState)
    {
        var opening = _window.Opening;
        var smallest = _window.Smallest;
        // Setting both limits equal to the opening size pins the window to exactly those
        // dimensions.
        var window = new Microsoft.Maui.Controls.Window(new DesktopWebViewPage(_root))
        {
            Title = _window.Title(_services),
            Width = opening.Width,
            Height = opening.Height,
            MinimumWidth = opening.Width,
            MinimumHeight = opening.Height,
            MaximumWidth = opening.Width,
            MaximumHeight = opening.Height,
        };
        // The callback lets the window be resized from the Smallest size upward with no maximum.
        CatalystWindowOpening.OpenAt(window, opening, () =>
        {
            window.MinimumWidth = smallest.Width;
            window.MinimumHeight = smallest.Height;
            window.MaximumWidth = double.PositiveInfinity;
            window.MaximumHeight = double.PositiveInfinity;
        });
        return window;
    }

    private readonly IServiceProvider _services;
    private readonly DesktopWindowOptions _window;
    private readonly DesktopRootComponent _root;
}
