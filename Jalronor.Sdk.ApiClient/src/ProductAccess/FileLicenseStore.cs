using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Keeps the kept license, the last-seen instant and the pending nonce and deactivation
/// code in one small JSON file under the host's application data folder.</summary>
/// <remarks><para>Each call takes one turn at a time and changes one value; a write goes to a
/// temporary file first and is then moved over the real one, as
/// <see cref="FileNonCommercialUseStore"/> does.</para>
/// <para>A file that cannot be read or parsed reads as nothing kept. What is read is only what
/// <see cref="ProductAccess"/> chose to keep, and it checks every token again.</para></remarks>
public sealed partial class FileLicenseStore : ILicenseStore
{
    /// <summary>Where the file sits under the host's application data folder.</summary>
    public static readonly string RelativePath = Path.Combine("product-access", "license.json");

    private static readonly JsonSerializerOptions Format =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly IAppDataFolder _folder;
    private readonly ILogger<FileLicenseStore> _log;
    private readonly SemaphoreSlim _turn = new(1, 1);

    /// <exception cref="ArgumentNullException">A required argument is <see langword="null"/>.</exception>
    public FileLicenseStore(IAppDataFolder folder, ILogger<FileLicenseStore> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(log);
        _folder = folder;
        _log = log;
    }

    private string ThePath => Path.Combine(_folder.Path, RelativePath);

    /// <inheritdoc />
    public Task<KeptLicense?> ReadAsync(CancellationToken cancellationToken) =>
        ReadAsync(record => record.License, cancellationToken);

    /// <inheritdoc />
    public Task KeepAsync(KeptLicense license, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(license);
        ArgumentException.ThrowIfNullOrWhiteSpace(license.Token, nameof(license));
        return ChangeAsync(record => record with { License = license }, cancellationToken);
    }

    /// <inheritdoc />
    public Task ClearAsync(CancellationToken cancellationToken) =>
        ChangeAsync(record => record with { License = null }, cancellationToken);

    /// <inheritdoc />
    public Task<DateTimeOffset?> LastSeenOnAsync(CancellationToken cancellationToken) =>
        ReadAsync(record => record.LastSeenOn, cancellationToken);

    /// <inheritdoc />
    public Task SeenAsync(DateTimeOffset instant, CancellationToken cancellationToken) =>
        // Monotonic: a late-finishing call never walks the recorded instant back.
        ChangeAsync(record => record.LastSeenOn is { } seen && seen >= instant
            ? record
            : record with { LastSeenOn = instant }, cancellationToken);

    /// <inheritdoc />
    public Task<string?> PendingNonceAsync(CancellationToken cancellationToken) =>
        ReadAsync(record => record.PendingNonce, cancellationToken);

    /// <inheritdoc />
    public Task KeepPendingNonceAsync(string nonce, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(nonce);
        return ChangeAsync(record => record with { PendingNonce = nonce }, cancellationToken);
    }

    /// <inheritdoc />
    public Task ForgetPendingNonceAsync(CancellationToken cancellationToken) =>
        ChangeAsync(record => record with { PendingNonce = null }, cancellationToken);

    /// <inheritdoc />
    public Task<string?> PendingDeactivationCodeAsync(CancellationToken cancellationToken) =>
        ReadAsync(record => record.PendingDeactivationCode, cancellationToken);

    /// <inheritdoc />
    public Task KeepPendingDeactivationCodeAsync(string code, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        return ChangeAsync(record => record with { PendingDeactivationCode = code }, cancellationToken);
    }

    /// <inheritdoc />
    public Task ForgetPendingDeactivationCodeAsync(CancellationToken cancellationToken) =>
        ChangeAsync(record => record with { PendingDeactivationCode = null }, cancellationToken);

    private async Task<T> ReadAsync<T>(Func<LicenseRecord, T> value, CancellationToken cancellationToken)
    {
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return value(await LoadAsync(cancellationToken).ConfigureAwait(false));
        }
        finally
        {
            _turn.Release();
        }
    }

    private async Task ChangeAsync(Func<LicenseRecord, LicenseRecord> change, CancellationToken cancellationToken)
    {
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var before = await LoadAsync(cancellationToken).ConfigureAwait(false);
            var after = change(before);
            if (after == before)
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(ThePath)!);
            // Write-then-move: a reader never sees a half-written file.
            var temporary = ThePath + ".tmp";
            await using (var stream = new FileStream(
                temporary, FileMode.Create, FileAccess.Write, FileShare.None,
                bufferSize: 4096, FileOptions.WriteThrough))
            {
                await JsonSerializer.SerializeAsync(stream, after, Format, cancellationToken).ConfigureAwait(false);
            }

            File.Move(temporary, ThePath, overwrite: true);
        }
        finally
        {
            _turn.Release();
        }
    }

    /// <summary>
    /// The caller must already hold the turn.
    /// </summary>
    private async Task<LicenseRecord> LoadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(ThePath))
            return new LicenseRecord();

        try
        {
            var text = await File.ReadAllTextAsync(ThePath, cancellationToken).ConfigureAwait(false);
            return JsonSerializer.Deserialize<LicenseRecord>(text, Format) ?? new LicenseRecord();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            Unreadable(_log, ThePath);
            return new LicenseRecord();
        }
    }

    /// <summary>The one shape the file holds.</summary>
    private sealed record LicenseRecord
    {
        public KeptLicense? License { get; init; }

        public DateTimeOffset? LastSeenOn { get; init; }

        public string? PendingNonce { get; init; }

        public string? PendingDeactivationCode { get; init; }
    }

    [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
        Message = "The license file at {Path} could not be read; nothing is taken as kept.")]
    private static partial void Unreadable(ILogger log, string path);
}
