namespace Jalronor.Sdk.Tunnels.Ssh;

/// <summary>Opens SSH tunnels to what a connection cannot reach directly.</summary>
public interface ISshTunnels
{
    Task<ISshTunnel> OpenAsync(SshTunnelOptions options, CancellationToken cancellationToken);
}

/// <summary>An open SSH tunnel; disposing it closes it.</summary>
public interface ISshTunnel : IAsyncDisposable
{
}

/// <summary>The tunnel a saved project's connection goes through.</summary>
public sealed record SshTunnelSettings
{
    public required string Host { get; init; }

    public int Port { get; init; } = 22;

    public required string User { get; init; }

    /// <summary>The host and port reached through the tunnel.</summary>
    public required string RemoteHost { get; init; }

    public required int RemotePort { get; init; }

    /// <summary>The name of the project secret that holds the password or key.</summary>
    public string? Secret { get; init; }
}

/// <summary>What a tunnel is opened with: its settings and the secret they name.</summary>
public sealed record SshTunnelOptions
{
    public required SshTunnelSettings Settings { get; init; }

    public string? Secret { get; init; }

    public static SshTunnelOptions Of(SshTunnelSettings settings, IReadOnlyDictionary<string, string> secrets)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(secrets);
        return new SshTunnelOptions
        {
            Settings = settings,
            Secret = settings.Secret is { } name && secrets.TryGetValue(name, out var secret) ? secret : null,
        };
    }
}
