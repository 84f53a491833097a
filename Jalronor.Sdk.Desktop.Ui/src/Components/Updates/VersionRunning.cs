using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// The version of the app that runs, as the host reads it for updates, else as the running build declares it.
/// </summary>
public sealed class VersionRunning
{
    private readonly DesktopUpdateOptions _updates;
    private readonly RunningBuild? _running;

    public VersionRunning(IOptions<DesktopUpdateOptions> updates, RunningBuild? running = null)
    {
        ArgumentNullException.ThrowIfNull(updates);

        _updates = updates.Value;
        _running = running;
    }

    /// <summary>Reads the version that runs.</summary>
    public Task<string> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A blank version in the settings counts as none.
        return Task.FromResult(string.IsNullOrWhiteSpace(_updates.CurrentVersion)
            ? (_running ?? RunningBuild.OfThisProcess()).Version
            : _updates.CurrentVersion);
    }
}
