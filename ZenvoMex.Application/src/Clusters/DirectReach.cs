using Jalronor.Sdk.Tunnels.Ssh;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Refuses every SSH tunnel, since every cluster is reached directly.
/// </summary>
internal sealed class DirectReach : ISshTunnels
{
    public Task<ISshTunnel> OpenAsync(SshTunnelOptions options, CancellationToken cancellationToken)
    {
        // Every attempt to open a tunnel throws, and nothing is opened.
        throw new NotSupportedException("Telnerix reaches every cluster directly, through no SSH tunnel.");
    }
}
