using System.IO;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Files;

public sealed record ReadCertificateFile : IQuery<CertificateFileReading>
{
    /// <summary>
    /// Where the file is on this machine. Whatever this asks for, this app's own permissions apply to it
    /// throughout — a certificate beyond those is a missing file, all the same as any other missing one.
    /// </summary>
    public required string Path { get; init; }
}

internal sealed class ReadCertificateFileHandler(Jalronor.Sdk.Desktop.Files.IMachineFiles files)
    : IQueryHandler<ReadCertificateFile, CertificateFileReading>
{
    /// <summary>A certificate is a paragraph of text; anything many times that size isn't one.</summary>
    public const int TheLargest = 1024 * 1024;

    /// <summary>
    /// Each refusal is returned as a value rather than thrown; only a null query throws here.
    /// </summary>
    public async Task<CertificateFileReading> HandleAsync(ReadCertificateFile query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        // A blank path is reported as missing without asking the file system.
        if (string.IsNullOrWhiteSpace(query.Path))
        {
            return new CertificateFileReading { Refusal = CertificateFileRefusal.Missing };
        }

        var info = await files.InfoAsync(query.Path, cancellationToken).ConfigureAwait(false);
        if (info.Refusal is { } infoRefusal)
        {
            return new CertificateFileReading { Refusal = RefusalOf(infoRefusal) };
        }

        // Checked from the file's info first, so an oversized file is refused without its bytes
        // being loaded.
        if (info.Content.Length > TheLargest)
        {
            return new CertificateFileReading { Refusal = CertificateFileRefusal.Oversized };
        }

        var bytes = await files.ReadBytesAsync(query.Path, cancellationToken).ConfigureAwait(false);
        if (bytes.Refusal is { } readRefusal)
        {
            return new CertificateFileReading { Refusal = RefusalOf(readRefusal) };
        }

        // Checked again on what was actually read, since the file can grow between the two calls.
        if (bytes.Content.Length > TheLargest)
        {
            return new CertificateFileReading { Refusal = CertificateFileRefusal.Oversized };
        }

        // A byte order mark, if present, picks the encoding and is left out of the text; without
        // one the reader decodes as UTF-8.
        using var reader = TextOf(bytes.Content);
        var pem = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);

        return NewCluster.ReadsAsCertificates(pem)
            ? new CertificateFileReading { Pem = pem }
            : new CertificateFileReading { Refusal = CertificateFileRefusal.NotCertificates };
    }

    /// <summary>
    /// Only the one the dialogs will be able to put right is told apart — a file that could not be found,
    /// or one this app may not read, is refused all the same, but it isn't a path that can be chosen
    /// again.
    /// </summary>
    private static CertificateFileRefusal RefusalOf(Jalronor.Sdk.Desktop.Files.MachineFileRefusal refusal)
        => refusal == Jalronor.Sdk.Desktop.Files.MachineFileRefusal.NotADirectory
            ? CertificateFileRefusal.NotAFile
            : CertificateFileRefusal.Unreadable;

    /// <summary>
    /// Reads the bytes through a stream rather than as a string, so that what's there isn't decoded by
    /// the platform's notion of the text around it: a certificate is ASCII, so reading them as UTF-8 —
    /// which is what they are — matches the platform's default on every machine this was made for, and
    /// decodes what a differing default would otherwise turn into replacement marks further on.
    /// </summary>
    private static StreamReader TextOf(byte[] bytes) => new(new MemoryStream(bytes, writable: false), detectEncodingFromByteOrderMarks: true);
}
