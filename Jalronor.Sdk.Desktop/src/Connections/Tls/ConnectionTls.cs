namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>
/// How a connection's TLS is checked and answered: the authorities trusted beyond the system's,
/// and the client identity.
/// </summary>
public sealed record ConnectionTls
{
    /// <summary>The system's authorities and no client identity.</summary>
    public static ConnectionTls OfTheSystem { get; } = new();

    /// <summary>Files of authorities to trust; none to trust the system's.</summary>
    public IReadOnlyList<string> CaFiles { get; init; } = [];

    public ClientIdentity ClientIdentity { get; init; } = ClientIdentity.None;

    /// <summary>Whether the client identity's key is encrypted and needs a password.</summary>
    public bool NeedsPassword { get; init; }

    /// <summary>
    /// The TLS form as it can be used, or null with what in it is refused: a named authority file
    /// that is blank, or a client identity without its certificate file.
    /// </summary>
    public static bool TryCreate(ConnectionTls draft, out ConnectionTls? tls, out IReadOnlyCollection<TlsRefusal> refused)
    {
        ArgumentNullException.ThrowIfNull(draft);
        List<TlsRefusal> refusals = [];
        if (draft.CaFiles.Any(string.IsNullOrWhiteSpace))
            refusals.Add(new TlsRefusal { Field = TlsField.Authority, Reason = TlsRefusalReason.Required });
        if (draft.ClientIdentity.Kind != ClientIdentityKind.None && string.IsNullOrWhiteSpace(draft.ClientIdentity.CertificateFile))
            refusals.Add(new TlsRefusal { Field = TlsField.ClientCertificate, Reason = TlsRefusalReason.Required });
        refused = refusals;
        tls = refusals.Count == 0
            ? draft with
            {
                CaFiles = [.. draft.CaFiles.Select(file => file.Trim())],
                NeedsPassword = draft.NeedsPassword && draft.ClientIdentity.Kind != ClientIdentityKind.None,
            }
            : null;
        return tls is not null;
    }

    public bool Equals(ConnectionTls? other) =>
        other is not null
        && CaFiles.SequenceEqual(other.CaFiles, StringComparer.Ordinal)
        && ClientIdentity == other.ClientIdentity
        && NeedsPassword == other.NeedsPassword;

    public override int GetHashCode() => HashCode.Combine(CaFiles.Count, ClientIdentity, NeedsPassword);
}

/// <summary>The fields of the TLS form. The authority is the default.</summary>
public enum TlsField
{
    Authority,

    ClientCertificate,
}

/// <summary>What is refused in one field of the TLS form.</summary>
public sealed record TlsRefusal
{
    public TlsField Field { get; init; }

    public TlsRefusalReason Reason { get; init; }
}

/// <summary>Why a field of the TLS form is refused.</summary>
public enum TlsRefusalReason
{
    /// <summary>The field must be filled in.</summary>
    Required,
}
