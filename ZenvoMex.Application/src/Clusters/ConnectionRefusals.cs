using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// Maps a failed cluster answer onto the connection registry's own refusal.
/// </summary>
internal static class ConnectionRefusals
{
    /// <summary>
    /// Translates each <c>cluster.*</c> failure; any other code is a programming error.
    /// </summary>
    public static ConnectionRefusal Of(Error error) =>
        error.Code switch
        {
            "cluster.unknown-context" =>
                ConnectionRefusal.Other("UnknownContext"),
            "cluster.incomplete-context" =>
                ConnectionRefusal.Other("IncompleteContext"),
            "cluster.unreachable" =>
                ConnectionRefusal.Because(ConnectionRefusalReason.ConnectionFailed, error.Message),
            "cluster.credential-refused" =>
                ConnectionRefusal.Because(ConnectionRefusalReason.SecretRejected, error.Message),
            "cluster.credential-plugin-failed" =>
                ConnectionRefusal.Other("CredentialPluginFailed", error.Message),
            "cluster.unreadable-kubeconfig" =>
                ConnectionRefusal.Other("UnreadableKubeconfig", error.Message),
            "cluster.timed-out" =>
                ConnectionRefusal.Because(ConnectionRefusalReason.AttemptTimedOut),
            _ => throw new InvalidOperationException(
                $"The cluster failed with '{error.Code}', which is no failure of {nameof(ClusterErrors)}."),
        };
}
