using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Keeps the declaration of non-commercial use in one small JSON file under the
/// host's application data folder.</summary>
/// <remarks><para>Reads, writes and withdrawals take one turn at a time. A write goes to a
/// temporary file first and is then moved over the real one, so a reader never finds a
/// half-written file.</para>
/// <para>A read never throws for a bad file: a file that cannot be read or parsed, or that
/// holds no instant, reads as nothing declared.</para>
/// <para>The file survives a restart.</para></remarks>
public sealed partial class FileNonCommercialUseStore : INonCommercialUseStore
{
    /// <summary>Where the file sits under the host's application data folder.</summary>
    public static readonly string RelativePath =
        Path.Combine("product-access", "non-commercial.json");

    /// <summary>
    /// Web defaults give camelCase names, so the file holds a "declaredOn" property, and reads
    /// match names without regard to case. Changing these options can leave files written by an
    /// earlier run unreadable, and those then read as nothing declared.
    /// </summary>
    private static readonly JsonSerializerOptions Format =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly IAppDataFolder _folder;
    private readonly ILogger<FileNonCommercialUseStore> _log;
    /// <summary>
    /// A count of one lets a single read, write or withdrawal run at a time. SemaphoreSlim is used
    /// because the work inside awaits, and a lock cannot be held across an await.
    /// </summary>
    private readonly SemaphoreSlim _turn = new(1, 1);

    /// <exception cref="ArgumentNullException">A required argument is <see langword="null"/>.</exception>
    public FileNonCommercialUseStore(IAppDataFolder folder, ILogger<FileNonCommercialUseStore> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(log);
        _folder = folder;
        _log = log;
    }

    /// <summary>
    /// The path is combined on every use, so it follows whatever the folder reports at that moment.
    /// </summary>
    private string ThePath => Path.Combine(_folder.Path, RelativePath);

    /// <inheritdoc />
    public async Task<DateTimeOffset?> DeclaredOnAsync(CancellationToken cancellationToken)
    {
        // If cancellation fires while this call waits for its turn, it throws before the turn is
        // taken. The finally block is not entered, so nothing is released that was never acquired.
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _turn.Release();
        }
    }

    /// <inheritdoc />
    public async Task DeclareAsync(DateTimeOffset declaredOn, CancellationToken cancellationToken)
    {
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The product-access folder is created on the first declaration. If it already exists,
            // this call does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(ThePath)!);

            // Write-then-move: a reader never sees a half-written file.
            var temporary = ThePath + ".tmp";
            // FileMode.Create truncates any temporary file left behind by an interrupted write.
            // WriteThrough asks the system to push the bytes to disk before the move.
            await using (var stream = new FileStream(
                temporary, FileMode.Create, FileAccess.Write, FileShare.None,
                bufferSize: 4096, FileOptions.WriteThrough))
            {
                await JsonSerializer
                    .SerializeAsync(stream, new DeclarationRecord { DeclaredOn = declaredOn }, Format, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Moving with overwrite replaces the old declaration in one step. If cancellation or a
            // failure happens before this line, the old file stays as it was and the .tmp file is
            // left behind.
            File.Move(temporary, ThePath, overwrite: true);
        }
        finally
        {
            _turn.Release();
        }
    }

    /// <inheritdoc />
    public async Task WithdrawAsync(CancellationToken cancellationToken)
    {
        // Withdrawal waits for any write in flight, so a file that is moved into place afterwards
        // is not left behind.
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Idempotent: there is nothing to delete when no file exists.
            if (File.Exists(ThePath))
                File.Delete(ThePath);
        }
        finally
        {
            _turn.Release();
        }
    }

    /// <summary>
    /// The caller must already hold the turn. This method takes no lock of its own.
    /// </summary>
    private async Task<DateTimeOffset?> ReadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(ThePath))
            return null;

        try
        {
            var text = await File.ReadAllTextAsync(ThePath, cancellationToken).ConfigureAwait(false);
            var record = JsonSerializer.Deserialize<DeclarationRecord>(text, Format);
            return record?.DeclaredOn
                   // A record without an instant is read as nothing declared, the same as
                   // were the file absent.
                   ?? throw new JsonException("The file holds no instant of the declaration.");
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // Every unreadable case is logged and treated like a missing file, so callers never
            // see these exceptions. Cancellation and any other exception type still propagate.
            Unreadable(_log, ThePath);
            return null;
        }
    }

    /// <summary>The one shape the file holds.</summary>
    private sealed record DeclarationRecord
    {
        /// <summary>
        /// The property is nullable so a file missing the instant deserializes without error and
        /// can be turned into nothing declared.
        /// </summary>
        public DateTimeOffset? DeclaredOn { get; init; }
    }

    [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
        Message = "The declaration of non-commercial use at {Path} could not be read; nothing is taken as declared.")]
    private static partial void Unreadable(ILogger log, string path);
}
