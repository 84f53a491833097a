using Jalronor.Sdk.Desktop.Files;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Files;

/// <summary>
/// Implements <see cref="IFileDialogs"/> over <see cref="FilePicker"/> and the CommunityToolkit built-in
/// <see cref="FileSaver"/>.
/// </summary>
/// <param name="picker">The MAUI file picker.</param>
/// <param name="saver">The CommunityToolkit file saver.</param>
public sealed class MauiFileDialogs(IFilePicker picker, IFileSaver saver) : IFileDialogs
{
    /// <summary>
    /// The MAUI file picker.
    /// </summary>
    private readonly IFilePicker _picker = picker ?? throw new ArgumentNullException(nameof(picker));

    /// <summary>
    /// The CommunityToolkit file saver.
    /// </summary>
    private readonly IFileSaver _saver = saver ?? throw new ArgumentNullException(nameof(saver));

    /// <inheritdoc />
    public async Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kinds);
        cancellationToken.ThrowIfCancellationRequested();

        // An empty list, or any kind that accepts anything, turns the filter off entirely.
        var any = kinds.Count is 0
            || kinds.Any(kind => kind.IsAny);

        // The token is not passed to the picker; it is checked only before and after the dialog.
        var picked = await _picker.PickAsync(options: new PickOptions
        {
            PickerTitle = null,

            // The MAUI file picker cannot represent a file of any kind.
            FileTypes = any
                ? null
                : FilterOf(kinds),
        });

        // A cancellation during the dialog discards whatever was picked.
        cancellationToken.ThrowIfCancellationRequested();

        // A file of a kind the application did not ask for is withheld, just as one the picker
        // could not filter out by itself on a platform would be.
        return picked is not null
            && (any || kinds.Any(kind => kind.Covers(picked.FullPath)))
                ? picked.FullPath
                : null;
    }

    /// <inheritdoc />
    public async Task<string?> SaveAsync(
        string suggestedName,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken)
    {
        // The name becomes part of a path below, so it is checked first.
        FileName.ThrowIfNotAFileName(suggestedName);

        ArgumentNullException.ThrowIfNull(write);

        cancellationToken.ThrowIfCancellationRequested();

        // The document is written to the OS-managed cache, and only then handed off to the platform sheet; the
        // built-in saver only ever reads the stream it is given.
        var directory = Directory.CreateDirectory(
            Path.Combine(FileSystem.Current.CacheDirectory, "saving", Guid.NewGuid().ToString("N")));

        // Every call gets a fresh directory, so this path never already exists and CreateNew
        // cannot collide.
        var written = Path.Combine(directory.FullName, suggestedName);

        try
        {
            await using (var stream = new FileStream(
                written,
                mode: FileMode.CreateNew,
                access: FileAccess.Write,
                share: FileShare.None,
                bufferSize: 1 << 12,
                useAsync: true))
            {
                // The writer gets a write-only stream; the saver later reads from a separate
                // stream.
                await write(stream, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                // Flushed with the token so a cancellation during the flush surfaces here.
                await stream.FlushAsync(cancellationToken);
            }

            FileSaverResult saved;

            // The finished file is reopened to read it from the start, after the writing stream
            // has closed.
            await using (var source = new FileStream(
                written,
                mode: FileMode.Open,
                access: FileAccess.Read,
                share: FileShare.Read,
                bufferSize: 1 << 12,
                useAsync: true))
            {
                saved = await _saver.SaveAsync(suggestedName, stream: source, cancellationToken);
            }

            // A cancellation after the saver returns still throws, even if the file was already
            // saved.
            cancellationToken.ThrowIfCancellationRequested();

            return saved switch
            {
                { IsSuccessful: true } => saved.FilePath,

                // An abandoned save, unlike a failed one, is not an error.
                { Exception: FileSaveException } => null,

                _ => throw saved.Exception
                   ?? new InvalidOperationException($"'{suggestedName}' was not saved."),
            };
        }
        finally
        {
            // The temporary directory is removed on every outcome, including failure and
            // cancellation.
            Directory.Delete(Path.GetDirectoryName(written)!, recursive: true);
        }
    }

    /// <summary>
    /// The file types the given file kinds span, keyed by platform.
    /// </summary>
    /// <remarks>
    /// On Mac Catalyst the native picker accepts a file by its <i>uniform type identifier</i>
    /// alone, so the identifiers are written out here too.
    /// </remarks>
    private static FilePickerFileType FilterOf(IReadOnlyList<FileKind> kinds)
    {
        // Case-insensitive, so ".MKV" and ".mkv" count as one extension.
        var extensions = kinds
            .SelectMany(kind => kind.Extensions)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Only these two platforms get an entry.
        var types = new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            [DevicePlatform.WinUI] = extensions,
            [DevicePlatform.MacCatalyst] = extensions
                .Select(UniformTypeOf)
                .Distinct(StringComparer.Ordinal)
                .ToArray(),
        };

        return new(types);
    }

    /// <summary>
    /// The uniform type identifier of a file <paramref name="extension"/>.
    /// </summary>
    private static string UniformTypeOf(string extension)
    {
        // Strips the leading dot, for example ".mkv" becomes "mkv". An empty extension throws
        // here.
        var type = UniformTypeIdentifiers.UTType.CreateFromExtension(extension[1..]);

        // An <i>unknown</i> extension has no conforming type, and accepts nothing.
        return type is null or { Dynamic: true }
            ? "public.data"
            : type.Identifier;
    }
}
