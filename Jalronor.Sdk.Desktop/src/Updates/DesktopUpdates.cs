using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>An update that can be applied.</summary>
public sealed record DesktopUpdate
{
    public required string Version { get; init; }

    public DesktopUpdateMode Mode { get; init; }
}

/// <summary>How an update is applied.</summary>
public enum DesktopUpdateMode
{
    /// <summary>An installer is downloaded for the user to run.</summary>
    Installer,

    /// <summary>Downloaded now, applied when the app next ends.</summary>
    Deferred,

    /// <summary>Downloaded, then applied at once by restarting the app.</summary>
    Restart,
}

/// <summary>The update on offer and how far its download has come.</summary>
public sealed record OfferedDesktopUpdate
{
    public required DesktopUpdate Update { get; init; }

    /// <summary>The release notes, or null when there are none.</summary>
    public string? Notes { get; init; }

    /// <summary>Whether the running version may no longer be used.</summary>
    public bool Mandatory { get; init; }

    public bool Downloading { get; init; }

    /// <summary>The download's progress, 0 to 100.</summary>
    public int Progress { get; init; }

    /// <summary>Whether the last download or apply failed.</summary>
    public bool Failed { get; init; }
}

/// <summary>What checking for an update found.</summary>
public sealed record DesktopUpdateCheck
{
    public required DesktopUpdateCheckOutcome Outcome { get; init; }

    /// <summary>The update found, when <see cref="Outcome"/> is <see cref="DesktopUpdateCheckOutcome.Available"/>.</summary>
    public DesktopUpdate? Update { get; init; }
}

public enum DesktopUpdateCheckOutcome
{
    Available,

    UpToDate,

    Failed,
}

/// <summary>The settings of updates, from the configuration section <c>DesktopUpdates</c>.</summary>
public sealed class DesktopUpdateOptions
{
    public const string Section = "DesktopUpdates";

    /// <summary>The version that runs, as the host reads it.</summary>
    public string? CurrentVersion { get; set; }

    /// <summary>Where releases are found: an address or a folder; none when unset.</summary>
    public string? Feed { get; set; }

    /// <summary>How long after one check the next is made, once started.</summary>
    public TimeSpan CheckEvery { get; set; } = TimeSpan.FromHours(4);
}

/// <summary>Where the offer looks for updates and how it applies them.</summary>
internal interface IDesktopUpdateSource
{
    /// <summary>The newest update on <paramref name="channel"/>, or null when the running version is the newest; throws when the check fails.</summary>
    Task<DesktopUpdateFound?> CheckAsync(DesktopUpdateChannel channel, CancellationToken cancellationToken);

    /// <summary>Downloads the update last found, telling progress from 0 to 100.</summary>
    Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken);

    /// <summary>Applies the update downloaded, as its mode says.</summary>
    void Apply();
}

/// <summary>An update a source found, with what the offer shows of it.</summary>
internal sealed record DesktopUpdateFound(DesktopUpdate Update, string? Notes, bool Mandatory);

/// <summary>The source when none is configured: every check fails, saying so.</summary>
internal sealed class NoDesktopUpdateSource : IDesktopUpdateSource
{
    public Task<DesktopUpdateFound?> CheckAsync(DesktopUpdateChannel channel, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("No source of updates is configured.");

    public Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken) =>
        throw new InvalidOperationException("No source of updates is configured.");

    public void Apply() => throw new InvalidOperationException("No source of updates is configured.");
}
