/*
 * Checks how the app closes and how it checks for updates. A close request succeeds, and runs the
 * end callback, only once no registered guard refuses it. Removing a guard by disposing its handle
 * takes it out of later requests. An update check run through Velopack while the app is not
 * installed ends as Failed, offers nothing, still records when it ran and logs the reason.
 */
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Velopack.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class LifetimeAndUpdateTests
{
    [Fact]
    public async Task A_guard_that_refuses_keeps_the_app_open_until_it_is_removed()
    {
        var ended = 0;
        // The callback counts how many times the app was actually ended.
        var guards = new DesktopCloseGuards(() => ended++, NullLogger.Instance);
        var refusing = guards.AddCloseGuard(_ => Task.FromResult(false));
        guards.AddCloseGuard(_ => Task.FromResult(true));

        // One guard refuses, so the request fails even though the other guard agrees, and the app
        // is not ended.
        Assert.False(await guards.RequestCloseAsync(CancellationToken.None));
        Assert.Equal(0, ended);

        // Disposing the handle from AddCloseGuard removes the refusing guard, so the next request
        // goes through and ends the app exactly once.
        refusing.Dispose();
        Assert.True(await guards.RequestCloseAsync(CancellationToken.None));
        Assert.Equal(1, ended);
    }

    [Fact]
    public async Task The_update_check_through_velopack_fails_while_the_app_is_not_installed()
    {
        var folder = Desktop.NewFolder();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DesktopUpdates:Feed"] = folder })
            .Build();
        var said = new Said();
        await using var desktop = Desktop.Start(folder, services => services
            .AddLogging(logging => logging.AddProvider(said)).AddDesktopUpdates(configuration).UsingVelopack());
        var offer = desktop.GetRequiredService<DesktopUpdateOffer>();

        var check = await offer.CheckNowAsync(CancellationToken.None);

        Assert.Equal(DesktopUpdateCheckOutcome.Failed, check.Outcome);
        Assert.Null(offer.Offered);
        Assert.NotNull(offer.LastChecked);
        Assert.Contains(said.Lines, line => line.Contains("not installed", StringComparison.Ordinal));
    }

    /// <summary>What was logged, line by line.</summary>
    sealed class Said : ILoggerProvider, ILogger
    {
        public List<string> Lines { get; } = [];

        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // The lock keeps concurrent log calls from corrupting the list.
            lock (Lines)
                Lines.Add(formatter(state, exception));
        }

        public void Dispose()
        {
        }
    }
}
