using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Sessions;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Desktop.Connections;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Connects to the cluster a kubeconfig context names, with the namespace chosen for it.
/// </summary>
public sealed record ConnectToCluster : ICommand<ConnectionAttempt<ClusterConnection>>
{
    public required string Context { get; init; }

    /// <summary>
    /// When the caller sets nothing, this is NamespaceChoice.None, never null.
    /// </summary>
    public NamespaceChoice Namespace { get; init; } = NamespaceChoice.None;
}
