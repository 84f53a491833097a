using Jalronor.Sdk.Tunnels.Ssh;

namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>What a connector is asked to connect to, with the secrets and the tunnel it gets.</summary>
public sealed record ConnectionRequest<TTarget>
{
    public required TTarget Target { get; init; }

    /// <summary>The target's secrets, by name.</summary>
    public IReadOnlyDictionary<string, string> Secrets { get; init; } = new Dictionary<string, string>();

    /// <summary>The tunnel opened for the connection, or null when it goes directly.</summary>
    public ISshTunnel? Tunnel { get; init; }
}
