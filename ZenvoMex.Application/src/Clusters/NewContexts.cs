namespace ZenvoMex.Application.Clusters;

using TelnerixDomain = ZenvoMex.Domain.Clusters;
using TelnerixContracts = ZenvoMex.Contracts.Clusters;

/// <summary>Turns the partner's shapes into the domain's, so the domain never sees the contracts project.</summary>
internal static class NewContexts
{
    /// <summary>
    /// Drops what was left blank, so it means unset where it would otherwise travel as its own value.
    /// </summary>
    public static TelnerixDomain.NewContext Of(
        TelnerixContracts.ContextDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // Only the certificate authority is blanked here; the remaining fields pass through as
        // drafted and are left to Trimmed.
        var context = new TelnerixDomain.NewContext
        {
            Name = draft.Name,
            Cluster = draft.Cluster,
            NewCluster = draft.NewCluster is { } cluster
                ? new TelnerixDomain.NewCluster
                {
                    Server = cluster.Server,
                    CertificateAuthority = string.IsNullOrWhiteSpace(cluster.CertificateAuthority)
                        ? null
                        : cluster.CertificateAuthority,
                    InsecureSkipTlsVerify = cluster.InsecureSkipTlsVerify
                }
                : null,
            User = draft.User,
            Token = draft.Token,
            ClientCertificate = draft.ClientCertificate is { } certificate
                ? new TelnerixDomain.NewClientCertificate
                {
                    Certificate = certificate.Certificate,
                    Key = certificate.Key
                }
                : null,
            Namespace = draft.Namespace,
            File = draft.File
        };

        // Trimmed runs last, on the fully built context, so it sees every field.
        return context.Trimmed();
    }
}
