using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZenvoMex.Domain.Clusters;

/// <summary>
/// A cluster being introduced to a kubeconfig.
///
/// The server and the certificate are checked together; a client certificate goes with the user,
/// not with the cluster.
/// </summary>
public sealed record NewCluster {
    /// <summary>
    /// The scheme the API server must answer on.
    /// </summary>
    const string TheScheme = "https";

    /// <summary>
    /// The PEM label every block of the certificate authority must carry.
    /// </summary>
    const string TheLabel = "CERTIFICATE";

    /// <summary>
    /// The HTTPS address of the cluster's API server.
    /// </summary>
    public required string Server {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// One or more certificates, in the PEM described by RFC 7468.
    ///
    /// Trusted for the API server from these bytes instead of from a file the kubeconfig
    /// names. Unset, the system store decides. Dropped by <see cref="Trimmed"/> when
    /// <see cref="InsecureSkipTlsVerify"/> is on.
    /// </summary>
    public string? CertificateAuthority {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// Whether the API server's certificate goes unchecked.
    /// </summary>
    public bool InsecureSkipTlsVerify {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The cluster with the whitespace an input tends to leave around the server removed.
    ///
    /// A skipped check states no certificate, whatever the input was left holding.
    /// </summary>
    public NewCluster Trimmed() => this with {
        Server = Server.Trim(),
        CertificateAuthority = InsecureSkipTlsVerify ? null : CertificateAuthority
    };

    /// <summary>
    /// Whether <paramref name="server"/> is an HTTPS address with a host, ignoring surrounding
    /// whitespace.
    /// </summary>
    public static bool IsAnAddressOfHttps(string? server) =>
        Uri.TryCreate(server?.Trim(), UriKind.Absolute, out var uri)
        && string.Equals(uri.Scheme, TheScheme, StringComparison.OrdinalIgnoreCase)
        && uri.Host.Length > 0;

    /// <summary>
    /// Whether <paramref name="pem"/> holds certificates this platform will read, and nothing
    /// but certificates.
    ///
    /// A header naming anything other than a certificate, and a body the platform will not
    /// load, each fail it. The bodies are loaded, not measured; a body the platform loads but
    /// cannot trust is the API server's word to refuse, not this one's. Empty, blank, or
    /// without a single certificate is the absence of what is looked for, and fails it.
    /// </summary>
    public static bool ReadsAsCertificates([NotNullWhen(true)] string? pem) {
        // Null, empty and whitespace-only input fail here, so the scan below only runs on text
        // that could hold a block.
        if (string.IsNullOrWhiteSpace(pem))
            return false;

        var text = pem.AsSpan();
        var certificates = 0;

        while (PemEncoding.TryFind(text, out var field)) {
            // The label is compared ordinally and case-sensitively, so a private key block or a
            // lowercase label fails the whole input, even beside valid certificates.
            if (!text[field.Label].SequenceEqual(TheLabel.AsSpan()))
                return false;

            try {
                // The certificate is loaded only to prove the platform reads it, and it is
                // disposed straight away because nothing keeps it.
                X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(
                    Convert.FromBase64String(text[field.Base64Data].ToString())
                );

                certificate.Dispose();
            }
            catch (Exception error) when (error is CryptographicException or FormatException) {
                return false;
            }

            certificates++;
            // Scanning resumes after this block, so every block is checked and text between blocks
            // is not looked at.
            text = text[field.Location.End..];
        }

        // Text with no PEM block at all, such as bare base64, fails here.
        return certificates > 0;
    }
}
