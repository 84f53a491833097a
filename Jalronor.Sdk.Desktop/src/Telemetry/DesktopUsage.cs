using System.Text.Json;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Telemetry;

/// <summary>The settings of usage recording, from the configuration section <c>DesktopTelemetry</c>.</summary>
public sealed class DesktopTelemetryOptions
{
    public const string Section = "DesktopTelemetry";

    /// <summary>The product the usage is of.</summary>
    public string Product { get; set; } = string.Empty;

    /// <summary>Whether usage is recorded at all.</summary>
    public bool Enabled { get; set; } = true;
}

/// <summary>
/// The app's usage, recorded on this machine only (how often and when it was started) in a file
/// of the app's folder. Nothing is sent anywhere.
/// </summary>
public sealed class DesktopUsage
{
    public const string FileName = "usage.json";

    readonly DesktopTelemetryOptions _options;
    readonly IAppDataFolder _folder;
    readonly TimeProvider _time;
    readonly ILogger<DesktopUsage> _log;
    int _started;

    internal DesktopUsage(IOptions<DesktopTelemetryOptions> options, IAppDataFolder folder, TimeProvider time, ILogger<DesktopUsage> log)
    {
        _options = options.Value;
        _folder = folder;
        _time = time;
        _log = log;
    }

    /// <summary>Records this start, without waiting; a second call does nothing.</summary>
    public void Start()
    {
        if (!_options.Enabled || Interlocked.Exchange(ref _started, 1) == 1)
            return;
        _ = RecordAsync();
    }

    async Task RecordAsync()
    {
        try
        {
            await using var file = new DesktopJsonFile<UsageRecord>(
                _folder, FileName, UsageJsonContext.Default.UsageRecord, new UsageRecord(), _time, _log);
            var now = _time.GetUtcNow();
            await file.UpdateAsync(record => record with
            {
                Product = _options.Product,
                Starts = record.Starts + 1,
                FirstStart = record.FirstStart ?? now,
                LastStart = now,
            }, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            _log.LogWarning(failure, "The usage of this start could not be recorded.");
        }
    }
}

internal sealed record UsageRecord
{
    public string Product { get; init; } = string.Empty;

    public int Starts { get; init; }

    public DateTimeOffset? FirstStart { get; init; }

    public DateTimeOffset? LastStart { get; init; }
}

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(UsageRecord))]
internal sealed partial class UsageJsonContext : JsonSerializerContext;
