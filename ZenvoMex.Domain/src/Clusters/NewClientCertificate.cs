using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ZenvoMex.Domain.Clusters;

/// <summary>A certificate of a client the user adds to a user of the kubeconfig.</summary>
public sealed record NewClientCertificate
{
    /// <summary>The certificate, in PEM: a public key of a certificate.</summary>
    public required string Certificate { get; init; }
    /// <summary>The matching private key, in PEM: the secret itself.</summary>
    public required string Key { get; init; }

    /// <summary>
    /// This replaces the record's generated member list, so ToString never shows the private key.
    /// It prints, for example, "Certificate = 1200 characters, Key = ***".
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append($"Certificate = {Certificate.Length} characters, Key = ***");
        return true;
    }
}
