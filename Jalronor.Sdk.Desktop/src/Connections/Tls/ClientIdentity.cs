namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>How a connection proves who it is to the server: nothing, or a certificate and its key.</summary>
public sealed record ClientIdentity
{
    public static ClientIdentity None { get; } = new() { Kind = ClientIdentityKind.None };

    public ClientIdentityKind Kind { get; init; }

    /// <summary>The file of the certificate.</summary>
    public string? CertificateFile { get; init; }

    /// <summary>The file of the key; null when the key follows the certificate in its file.</summary>
    public string? KeyFile { get; init; }
}

/// <summary>The kinds of client identity.</summary>
public enum ClientIdentityKind
{
    /// <summary>No client certificate.</summary>
    None,

    /// <summary>A certificate file, with its key in a file of its own or after the certificate.</summary>
    Certificate,

    /// <summary>One PEM file holding the certificate and its key.</summary>
    Pem,
}
