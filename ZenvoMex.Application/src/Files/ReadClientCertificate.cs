using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Files;

/// <summary>
/// ToString replaces the record's built-in one, which would list every property, Password included,
/// wherever the query is logged.
/// </summary>
public sealed record ReadClientCertificate : IQuery<ClientCertificateReading>
{
    /// <summary>Where the certificate is on this machine.</summary>
    public required ClientIdentity Identity { get; init; }

    /// <summary>What unlocks it, where there is one.</summary>
    public string? Password { get; init; }

    /// <summary>Shows whether there is a password, never the password itself.</summary>
    public override string ToString()
        => $"{nameof(ReadClientCertificate)} {{ {nameof(Identity)} = {Identity}, {nameof(Password)} = {(Password is null ? "null" : "***")} }}";
}
