/*
 * Implements the update source with Velopack. Each check builds a new UpdateManager from the
 * configured feed and channel, and keeps it together with what it found, so DownloadAsync and
 * Apply act on that result. Both of them throw unless the last completed check found something. A
 * found update is always reported in Restart mode and never as mandatory.
 */
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Options;
using Velopack;

namespace Jalronor.Sdk.Desktop.Velopack;

/// <summary>
/// Updates through Velopack from the configured feed. Whatever Velopack says (no feed, not
/// installed, nothing newer) is what the check reports.
/// </summary>
internal sealed class VelopackUpdateSource(IOptions<DesktopUpdateOptions> options) : IDesktopUpdateSource
{
    UpdateManager? _manager;
    UpdateInfo? _found;

    public async Task<DesktopUpdateFound?> CheckAsync(DesktopUpdateChannel channel, CancellationToken cancellationToken)
    {
        // A missing feed is passed to Velopack as an empty string. Beta asks for the "beta"
        // channel, and any other channel leaves ExplicitChannel null.
        var manager = new UpdateManager(options.Value.Feed ?? string.Empty, new UpdateOptions
        {
            ExplicitChannel = channel == DesktopUpdateChannel.Beta ? "beta" : null,
        });
        // Cancellation is checked only here, because CheckForUpdatesAsync is called without the
        // token.
        cancellationToken.ThrowIfCancellationRequested();
        var found = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
        // The fields change only after the check returns, so a failed check keeps the previous
        // result. A null result makes a later download or apply throw.
        _manager = manager;
        _found = found;
        return found is null
            ? null
            : new DesktopUpdateFound(
                new DesktopUpdate { Version = found.TargetFullRelease.Version.ToString(), Mode = DesktopUpdateMode.Restart },
                found.TargetFullRelease.NotesMarkdown,
                Mandatory: false);
    }

    public Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken)
    {
        var (manager, found) = Found();
        return manager.DownloadUpdatesAsync(found, progress, cancelToken: cancellationToken);
    }

    public void Apply()
    {
        var (manager, found) = Found();
        // Applies the release the last check targeted, the same one that was downloaded.
        manager.ApplyUpdatesAndRestart(found.TargetFullRelease);
    }

    (UpdateManager Manager, UpdateInfo Found) Found() =>
        _manager is { } manager && _found is { } found
            ? (manager, found)
            : throw new InvalidOperationException("No update was found to download.");
}
