/*
 * Reads a manifest file from disk into text. The size is checked against a 5 MiB limit from file
 * info before reading, and checked again on the bytes read. A UTF-8 byte order mark is dropped,
 * and the rest is decoded strictly. Except for a null query, every failure comes back as a refusal
 * inside the result rather than as an exception.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Files;

/// <summary>Reads a manifest file, to apply it; through <see cref="IMachineFiles"/>.</summary>
public sealed record ReadManifestFile : IQuery<ManifestFileReading>
{
    /// <summary>The path of the file.</summary>
    public required string Path { get; init; }
}

internal sealed class ReadManifestFileHandler(IMachineFiles files) : IQueryHandler<ReadManifestFile, ManifestFileReading>
{
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes; the checks use a strict greater-than, so a file of
    /// exactly this size is accepted.
    /// </summary>
    public const int TheLargest = 5 * 1024 * 1024;

    public async Task<ManifestFileReading> HandleAsync(ReadManifestFile query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The name is taken before the blank-path check so that even that refusal carries it.
        var name = Path.GetFileName(query.Path);
        if (string.IsNullOrWhiteSpace(query.Path))
            return Refused(query.Path, name, ManifestFileRefusal.Unreadable);

        // Checking the size from file info first avoids loading an oversized file into memory.
        var info = await files.InfoAsync(query.Path, cancellationToken);
        if (info.Refusal is not null)
            return Refused(query.Path, name, RefusalOf(info.Refusal.Value));
        if (info.Content.Length > TheLargest)
            return Refused(query.Path, name, ManifestFileRefusal.TooLarge);

        var read = await files.ReadBytesAsync(query.Path, cancellationToken);
        if (read.Refusal is not null)
            return Refused(query.Path, name, RefusalOf(read.Refusal.Value));
        var bytes = read.Content!;
        // The file can grow between the info call and the read, so the limit is checked again on
        // the bytes actually read.
        if (bytes.Length > TheLargest)
            return Refused(query.Path, name, ManifestFileRefusal.TooLarge);

        var body = bytes.AsSpan();
        // The three-byte UTF-8 byte order mark is removed so it does not appear as a leading
        // character in the text.
        if (body.StartsWith(System.Text.Encoding.UTF8.Preamble))
            body = body[System.Text.Encoding.UTF8.Preamble.Length..];
        try
        {
            return new ManifestFileReading { Name = name, Path = query.Path, Text = TheStrictUtf8.GetString(body) };
        }
        catch (System.Text.DecoderFallbackException)
        {
            // Bytes that are not valid UTF-8 make the strict decoder throw, and that is reported
            // as Unreadable.
            return Refused(query.Path, name, ManifestFileRefusal.Unreadable);
        }
    }

    /// <summary>A denial of rights stays a denial; the rest of refusals make the file unreadable.</summary>
    static ManifestFileRefusal RefusalOf(MachineFileRefusal refusal) => refusal == MachineFileRefusal.Denied
        ? ManifestFileRefusal.Denied
        : ManifestFileRefusal.Unreadable;

    /// <summary>
    /// A refused reading carries the name, the path and the reason, but no text.
    /// </summary>
    static ManifestFileReading Refused(string path, string name, ManifestFileRefusal refusal) => new()
    {
        Name = name,
        Path = path,
        Refusal = refusal,
    };

    /// <summary>
    /// throwOnInvalidBytes makes malformed input raise an exception instead of being replaced
    /// silently.
    /// </summary>
    static readonly System.Text.UTF8Encoding TheStrictUtf8 = new(false, throwOnInvalidBytes: true);
}
