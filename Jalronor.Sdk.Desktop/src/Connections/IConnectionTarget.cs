using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Tunnels.Ssh;

namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>Something that can be connected to: a saved project with the secrets it needs.</summary>
public interface IConnectionTarget
{
    SavedProjectId Id { get; }

    /// <summary>The names of the secrets without which no connection is tried.</summary>
    IReadOnlyList<string> SecretsNeeded { get; }

    /// <summary>The names of the secrets passed on when they are kept.</summary>
    IReadOnlyList<string> SecretsOptional { get; }

    /// <summary>The SSH tunnel the connection goes through, or null to connect directly.</summary>
    SshTunnelSettings? Tunnel { get; }
}
