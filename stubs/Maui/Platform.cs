// Stand-in for the platform's part of a MAUI Catalyst app: UIApplication.Main builds the app through its delegate,
// creates the Application's window and serves it to a browser with Blazor Server on 127.0.0.1 (port from the
// setting BrowserHost:Port, any free one when unset), prints the address and runs until the app quits.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Controls;

namespace UIKit
{
    using Microsoft.Maui;
    using Microsoft.Maui.Platform;

    public class UIApplication : Foundation.NSObject
    {
        public static void Main(string[]? args, string? principalClassName, Type? delegateClassName)
        {
            var appDelegate = (MauiUIApplicationDelegate)Activator.CreateInstance(delegateClassName!, nonPublic: true)!;
            BrowserHost.RunAsync(appDelegate).GetAwaiter().GetResult();
        }
    }
}

namespace Microsoft.Maui.Platform
{
    using Microsoft.Maui.Hosting;

    /// <summary>Serves the app's window to a browser: the window's BlazorWebView root components become Blazor Server components.</summary>
    public static class BrowserHost
    {
        internal static BlazorWebView? View { get; private set; }

        /// <summary>Builds the app through its delegate, opens its window and serves it; the address it prints is the window.</summary>
        public static async Task RunAsync(MauiUIApplicationDelegate appDelegate)
        {
            var app = appDelegate.Launch();
            IPlatformApplication.Current = appDelegate;
            await using var started = await StartAsync(app);
            Console.WriteLine($"Open {started.Address} in a browser.");
            await app.Web.WaitForShutdownAsync();
        }

        /// <summary>Opens the app's window and starts serving it; the address is the window's.</summary>
        public static async Task<Started> StartAsync(MauiApp app)
        {
            var web = app.Web;
            var application = (Application)web.Services.GetRequiredService<IApplication>();
            Application.Current = application;
            var window = application.CreateWindow(null);
            application.OpenedWindow = window;
            View = (window.Page as ContentPage)?.Content as BlazorWebView
                ?? throw new InvalidOperationException("The window holds no BlazorWebView.");
            View.Window = window;
            var lifetime = web.Services.GetRequiredService<IHostApplicationLifetime>();
            application.Quitting = lifetime.StopApplication;

            var port = web.Configuration.GetValue<int?>("BrowserHost:Port") ?? 0;
            web.Urls.Add($"http://127.0.0.1:{port}");
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, web.Environment.ApplicationName + ".staticwebassets.endpoints.json")))
            {
                web.MapStaticAssets();
            }
            else
            {
                web.UseStaticFiles();
            }

            web.UseAntiforgery();
            web.MapRazorComponents<HostDocument>().AddInteractiveServerRenderMode();
            await web.StartAsync();
            window.RaiseCreated();
            View.RaiseLoaded();
            var address = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            return new Started(app, address);
        }

        public sealed class Started(MauiApp app, string address) : IAsyncDisposable
        {
            public string Address { get; } = address;

            public async ValueTask DisposeAsync()
            {
                await app.Web.StopAsync();
                await app.DisposeAsync();
            }
        }
    }

    /// <summary>A browser that connects is the window being activated.</summary>
    internal sealed class WindowActivation : CircuitHandler
    {
        public override Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            Application.Current?.OpenedWindow?.RaiseActivated();
            return Task.CompletedTask;
        }
    }

    /// <summary>Any path serves the host page; the app's own router does the routing.</summary>
    [Route("/")]
    [Route("/{*path:nonfile}")]
    public sealed class AnyPath : ComponentBase
    {
        [Parameter]
        public string? Path { get; set; }
    }

    /// <summary>The host page of the BlazorWebView, each root component rendered interactively in its element.</summary>
    public sealed class HostDocument : ComponentBase
    {
        [Inject]
        IWebHostEnvironment Environment { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var view = BrowserHost.View!;
            var page = HostPage(view.HostPage!)
                .Replace("_framework/blazor.webview.js", "_framework/blazor.web.js")
                .Replace("autostart=\"false\"", string.Empty);
            if (view.Window?.Title is { } title)
            {
                page = System.Text.RegularExpressions.Regex.Replace(page, "<title>.*?</title>", $"<title>{System.Net.WebUtility.HtmlEncode(title)}</title>");
            }

            var sequence = 0;
            foreach (var root in view.RootComponents)
            {
                var element = page.IndexOf($"id=\"{root.Selector!.TrimStart('#')}\"", StringComparison.Ordinal);
                if (element < 0) continue;
                var inside = page.IndexOf('>', element) + 1;
                var closing = page.IndexOf("</", inside, StringComparison.Ordinal);
                builder.AddMarkupContent(sequence++, page[..inside]);
                builder.OpenComponent(sequence++, root.ComponentType!);
                builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
                builder.CloseComponent();
                page = page[closing..];
            }

            builder.AddMarkupContent(sequence, page);
        }

        string HostPage(string path)
        {
            var file = Environment.WebRootFileProvider.GetFileInfo(path.StartsWith("wwwroot/", StringComparison.Ordinal) ? path["wwwroot/".Length..] : path);
            using var reader = new StreamReader(file.CreateReadStream());
            return reader.ReadToEnd();
        }
    }
}
