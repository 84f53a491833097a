// Stand-in for Microsoft.Maui.Hosting (MauiApp, MauiAppBuilder) and UseMauiApp: the builder wraps ASP.NET Core's
// WebApplicationBuilder, so one container serves the app and its browser circuits.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp : IDisposable, IAsyncDisposable
    {
        internal MauiApp(WebApplication web) => Web = web;

        internal WebApplication Web { get; }

        public IServiceProvider Services => Web.Services;

        public static MauiAppBuilder CreateBuilder() => new();

        public void Dispose() => ((IDisposable)Web).Dispose();

        public ValueTask DisposeAsync() => Web.DisposeAsync();
    }

    public sealed class MauiAppBuilder
    {
        /// <summary>
        /// Unlike MAUI's builder, this one already registers Razor components with interactive
        /// server rendering, a 16 MiB hub message limit and the circuit handler that raises the
        /// window's Activated event.
        /// </summary>
        internal MauiAppBuilder()
        {
            var entry = Assembly.GetEntryAssembly();
            Web = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = entry?.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            Web.WebHost.UseStaticWebAssets();
            Web.Services.AddRazorComponents().AddInteractiveServerComponents()
                .AddHubOptions(hub => hub.MaximumReceiveMessageSize = 16 * 1024 * 1024);
            Web.Services.TryAddEnumerable(ServiceDescriptor.Scoped<CircuitHandler, Platform.WindowActivation>());
        }

        internal WebApplicationBuilder Web { get; }

        public IServiceCollection Services => Web.Services;

        public ConfigurationManager Configuration => Web.Configuration;

        public MauiAppBuilder ConfigureContainer<TBuilder>(IServiceProviderFactory<TBuilder> factory, Action<TBuilder>? configure = null)
            where TBuilder : notnull
        {
            Web.Host.UseServiceProviderFactory(factory);
            if (configure is not null) Web.Host.ConfigureContainer(configure);
            return this;
        }

        public MauiApp Build()
        {
            // The environment comes last, so a setting given there (BrowserHost__Port) overrides the embedded settings files.
            Web.Configuration.AddEnvironmentVariables();
            return new(Web.Build());
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder, Func<IServiceProvider, TApp> implementationFactory)
            where TApp : class, IApplication
        {
            builder.Services.TryAddSingleton<IApplication>(implementationFactory);
            return builder;
        }
    }
}
