using System.Security.Cryptography;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using ZenvoMex.Contracts.Clusters;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace ZenvoMex.Application.Files;

/// <summary>The client certificate of an identity, through <see cref="TlsMaterial"/>; its key, from its own file or else from the file
/// of the certificate, through <see cref="IMachineFiles"/> and, where it is an encrypted PKCS 8 key, with its password.</summary>
internal sealed class ReadClientCertificateHandler(TlsMaterial material, IMachineFiles files) : IQueryHandler<ReadClientCertificate, ClientCertificateReading>
{
    /// <summary>
    /// Checked in <see cref="KeyOf"/> before the plain key label's EndsWith check, since this label
    /// also ends with "PRIVATE KEY" and would otherwise be returned still encrypted.
    /// </summary>
    const string TheEncryptedLabel = "ENCRYPTED PRIVATE KEY";

    const string TheKeyLabel = "PRIVATE KEY";

    public async Task<ClientCertificateReading> HandleAsync(ReadClientCertificate query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var identity = query.Identity;
        if (identity.Kind == ClientIdentityKind.None || string.IsNullOrWhiteSpace(identity.CertificateFile))
            throw new ArgumentException("The certificate of a user of the kubeconfig is a certificate in PEM and its key.", nameof(query));

        var read = await material.LoadClientCertificateAsync(identity, query.Password, cancellationToken);
        if (read.IsRefused)
            return new ClientCertificateReading { Refusal = read.Refusal, File = read.File };

        using var certificate = read.Content!;
        // With no key file of its own, the key is searched for in the certificate file, where it
        // may follow the certificate block.
        var keyFile = string.IsNullOrWhiteSpace(identity.KeyFile) ? identity.CertificateFile : identity.KeyFile;
        var document = await files.ReadTextAsync(keyFile!, cancellationToken);
        // A refused read of the key file and a file with no usable key both come back as
        // Unreadable, naming the key file.
        var key = document.Refusal is null ? KeyOf(document.Content, certificate, query.Password) : null;
        return key is null
            ? new ClientCertificateReading { Refusal = TlsMaterialRefusal.Unreadable, File = keyFile }
            : new ClientCertificateReading
            {
                Certificate = new ClientCertificateDraft
                {
                    Certificate = certificate.ExportCertificatePem(),
                    Key = key,
                },
            };
    }

    /// <summary>The PEM of the first key in a label that is a key, decrypted with its password when it is encrypted;
    /// <see langword="null"/> when no block of the document is one.</summary>
    static string? KeyOf(string pem, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string? password)
    {
        var rest = pem.AsSpan();
        while (PemEncoding.TryFind(rest, out var location))
        {
            var label = rest[location.Label];
            // Must stay ahead of the EndsWith check below; an encrypted block that fails to
            // decrypt ends the search rather than trying later blocks.
            if (label.SequenceEqual(TheEncryptedLabel.AsSpan()))
                return Decrypted(rest[location.Location].ToString(), certificate, password ?? string.Empty);
            // Matches "PRIVATE KEY" and labels ending with it, such as "RSA PRIVATE KEY" and "EC
            // PRIVATE KEY"; such blocks are returned as they stand.
            if (label.EndsWith(TheKeyLabel.AsSpan(), StringComparison.Ordinal))
                return rest[location.Location].ToString();
            // Any other block, such as the certificate itself, is skipped and the search resumes
            // after its end.
            rest = rest[location.Location.End.Value..];
        }
        return null;
    }

    static string? Decrypted(string pem, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string password)
    {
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
            key.ImportFromEncryptedPem(pem.AsSpan(), password);
            // The draft holds the key decrypted, as unencrypted PKCS 8 PEM.
            return key.ExportPkcs8PrivateKeyPem();
        }
        catch (CryptographicException)
        {
            // A wrong password or a malformed block yields null rather than throwing.
            return null;
        }
    }
}
