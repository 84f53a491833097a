// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui: the BlazorWebView's root components are served by
// the browser host (Platform.cs) with Blazor Server instead of a native web view.
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public sealed class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }

    public sealed class BlazorWebView : Microsoft.Maui.Controls.View
    {
        public string? HostPage { get; set; }

        public IList<RootComponent> RootComponents { get; } = [];
    }

    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services;
    }
}
