using Jalronor.Sdk.Desktop.Connections.Tls;

namespace ZenvoMex.Contracts.Clusters;

/// What reading the client certificate produced, and from where. Both the
/// certificate and the refusal can be present or absent: a cluster may
/// offer none, the file may hold no PEM for its entry, or the entry may
/// carry only a key.
///
/// Sanitised: carries no kubeconfig path.
public sealed record ClientCertificateReading
{
    /// <summary>
    /// Independent of Refusal: both, either or neither may be set.
    /// </summary>
    public ClientCertificateDraft? Certificate { get; init; }

    public TlsMaterialRefusal? Refusal { get; init; }

    /// <summary>
    /// Nullable like the other two.
    /// </summary>
    public string? File { get; init; }
}
