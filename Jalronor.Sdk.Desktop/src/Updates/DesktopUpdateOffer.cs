using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// The update on offer: checked for now and, once started, every so often on the channel the
/// settings name; downloaded and applied when the user asks.
/// </summary>
public sealed class DesktopUpdateOffer : IDisposable
{
    readonly IDesktopUpdateSource _source;
    readonly DesktopUpdateOptions _options;
    readonly DesktopSettingsState? _settings;
    readonly TimeProvider _time;
    readonly ILogger _log;
    readonly Lock _lock = new();
    ITimer? _timer;
    string? _dismissed;

    internal DesktopUpdateOffer(
        IDesktopUpdateSource source, IOptions<DesktopUpdateOptions> options, TimeProvider time, ILogger<DesktopUpdateOffer> log,
        DesktopSettingsState? settings = null)
    {
        _source = source;
        _options = options.Value;
        _settings = settings;
        _time = time;
        _log = log;
    }

    /// <summary>The update on offer; null when there is none or it was dismissed.</summary>
    public OfferedDesktopUpdate? Offered { get; private set; }

    /// <summary>The version that runs.</summary>
    public string? CurrentVersion => _options.CurrentVersion;

    /// <summary>When the last check ended.</summary>
    public DateTimeOffset? LastChecked { get; private set; }

    /// <summary>Raised when the offer changes.</summary>
    public event Action? Changed;

    /// <summary>Raised when a check ends.</summary>
    public event Action? Checked;

    /// <summary>Checks now and then every <see cref="DesktopUpdateOptions.CheckEvery"/>; a second call does nothing.</summary>
    public void Start()
    {
        lock (_lock)
        {
            if (_timer is not null)
                return;
            _timer = _time.CreateTimer(_ => _ = CheckNowAsync(CancellationToken.None), null, TimeSpan.Zero, _options.CheckEvery);
        }
    }

    /// <summary>Withdraws the offer; the same version is not offered again in this run unless it is mandatory.</summary>
    public void Dismiss()
    {
        lock (_lock)
        {
            if (Offered is null)
                return;
            _dismissed = Offered.Update.Version;
            Offered = null;
        }
        Changed?.Invoke();
    }

    /// <summary>Checks for an update now.</summary>
    public async Task<DesktopUpdateCheck> CheckNowAsync(CancellationToken cancellationToken)
    {
        DesktopUpdateCheck check;
        try
        {
            var channel = _settings?.Current.UpdateChannel ?? DesktopUpdateChannel.Stable;
            var found = await _source.CheckAsync(channel, cancellationToken).ConfigureAwait(false);
            lock (_lock)
            {
                if (found is null)
                    Offered = null;
                else if (Offered?.Update != found.Update && (found.Mandatory || found.Update.Version != _dismissed))
                    Offered = new OfferedDesktopUpdate { Update = found.Update, Notes = found.Notes, Mandatory = found.Mandatory };
            }
            check = found is null
                ? new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.UpToDate }
                : new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.Available, Update = found.Update };
        }
        catch (Exception failure) when (failure is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _log.LogWarning(failure, "Checking for an update failed: {Reason}", failure.Message);
            check = new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.Failed };
        }
        LastChecked = _time.GetUtcNow();
        Changed?.Invoke();
        Checked?.Invoke();
        return check;
    }

    /// <summary>Downloads the update on offer and applies it; a failure is kept on the offer.</summary>
    public async Task ApplyAsync(CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            if (Offered is not { Downloading: false } offered)
                return;
            Offered = offered with { Downloading = true, Progress = 0, Failed = false };
        }
        Changed?.Invoke();
        try
        {
            await _source.DownloadAsync(progress =>
            {
                lock (_lock)
                {
                    if (Offered is { } offered)
                        Offered = offered with { Progress = Math.Clamp(progress, 0, 100) };
                }
                Changed?.Invoke();
            }, cancellationToken).ConfigureAwait(false);
            _source.Apply();
        }
        catch (Exception failure)
        {
            _log.LogWarning(failure, "The update could not be applied.");
            lock (_lock)
            {
                if (Offered is { } offered)
                    Offered = offered with { Downloading = false, Failed = true };
            }
            Changed?.Invoke();
        }
    }

    public void Dispose() => _timer?.Dispose();
}
