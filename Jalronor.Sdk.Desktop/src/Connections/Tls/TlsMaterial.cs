using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Loads the TLS material a connection's settings name from the machine's files.</summary>
public sealed class TlsMaterial
{
    /// <summary>
    /// The certificate of <paramref name="identity"/>, read from its certificate file. The key (from
    /// its own file or after the certificate) must belong to the certificate; with a
    /// <paramref name="password"/>, it must be an encrypted one that the password opens.
    /// </summary>
    public async Task<TlsMaterialReading> LoadClientCertificateAsync(
        ClientIdentity identity, string? password, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(identity);
        if (identity.Kind == ClientIdentityKind.None || string.IsNullOrWhiteSpace(identity.CertificateFile))
            throw new ArgumentException("The identity names no certificate file.", nameof(identity));
        var file = identity.CertificateFile;
        var (text, refusal) = await ReadAsync(file, cancellationToken).ConfigureAwait(false);
        if (text is null)
            return TlsMaterialReading.Refused(refusal!.Value, file);
        X509Certificate2 certificate;
        try
        {
            certificate = X509Certificate2.CreateFromPem(text);
        }
        catch (CryptographicException)
        {
            return TlsMaterialReading.Refused(TlsMaterialRefusal.NoCertificate, file);
        }
        var keyFile = string.IsNullOrWhiteSpace(identity.KeyFile) ? file : identity.KeyFile;
        var keyText = keyFile == file ? text : null;
        if (keyText is null)
        {
            (keyText, refusal) = await ReadAsync(keyFile, cancellationToken).ConfigureAwait(false);
            if (keyText is null)
            {
                certificate.Dispose();
                return TlsMaterialReading.Refused(refusal!.Value, keyFile);
            }
        }
        if (KeyRefusalOf(certificate, keyText, password) is { } refused)
        {
            certificate.Dispose();
            return TlsMaterialReading.Refused(refused, keyFile);
        }
        return TlsMaterialReading.Loaded(certificate, file);
    }

    static async Task<(string? Text, TlsMaterialRefusal? Refusal)> ReadAsync(string file, CancellationToken cancellationToken)
    {
        if (!File.Exists(file))
            return (null, TlsMaterialRefusal.FileMissing);
        try
        {
            return (await File.ReadAllTextAsync(file, cancellationToken).ConfigureAwait(false), null);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            return (null, TlsMaterialRefusal.FileUnreadable);
        }
    }

    /// <summary>
    /// Why the key in <paramref name="pem"/> will not do for <paramref name="certificate"/>. Without a password, only
    /// a plain key found there is checked, and nothing else is refused: reading the key is left to the caller.
    /// </summary>
    static TlsMaterialRefusal? KeyRefusalOf(X509Certificate2 certificate, string pem, string? password)
    {
        var encrypted = pem.Contains("-----BEGIN ENCRYPTED PRIVATE KEY-----", StringComparison.Ordinal);
        var plain = !encrypted && pem.Contains("PRIVATE KEY-----", StringComparison.Ordinal);
        if (password is null ? !plain : !encrypted)
            return password is null ? null : plain ? TlsMaterialRefusal.IdentityKeyNotEncrypted : TlsMaterialRefusal.Unreadable;
        using AsymmetricAlgorithm? key = certificate.GetKeyAlgorithm() switch
        {
            "1.2.840.113549.1.1.1" => RSA.Create(),
            "1.2.840.10045.2.1" => ECDsa.Create(),
            _ => null,
        };
        if (key is null)
            return null;
        try
        {
            if (password is null)
                key.ImportFromPem(pem);
            else
                key.ImportFromEncryptedPem(pem, password);
        }
        catch (Exception failure) when (failure is CryptographicException or ArgumentException)
        {
            return password is null ? null : TlsMaterialRefusal.IdentityPasswordRefused;
        }
        // The key belongs to the certificate when their public halves are the same.
        return key.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(certificate.PublicKey.ExportSubjectPublicKeyInfo())
            ? null
            : TlsMaterialRefusal.IdentityKeyDoesNotMatch;
    }
}

/// <summary>What loading TLS material gave: the certificate, or why not, and the file it came to.</summary>
public sealed record TlsMaterialReading
{
    public X509Certificate2? Content { get; init; }

    public TlsMaterialRefusal? Refusal { get; init; }

    /// <summary>The file read last: the one refused, or the certificate's.</summary>
    public string? File { get; init; }

    public bool IsRefused => Refusal is not null;

    public static TlsMaterialReading Loaded(X509Certificate2 certificate, string file) => new() { Content = certificate, File = file };

    public static TlsMaterialReading Refused(TlsMaterialRefusal refusal, string file) => new() { Refusal = refusal, File = file };
}
