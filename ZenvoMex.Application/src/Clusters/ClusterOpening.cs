using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// The answer to opening a cluster: its server and namespaces when it opened,
/// otherwise the failure.
/// </summary>
public sealed class ClusterOpening
{
    private ClusterOpening(ClusterServer? server, IReadOnlyList<string>? namespaces, Result outcome)
    {
        Server = server;
        Namespaces = namespaces;
        Outcome = outcome;
    }

    /// <summary>
    /// The server the cluster was opened to; absent on a failed answer.
    /// </summary>
    public ClusterServer? Server { get; }

    /// <summary>
    /// The namespaces the gateway could name, in the order given; absent on a failed
    /// answer or when none were given.
    /// </summary>
    public IReadOnlyList<string>? Namespaces { get; }

    /// <summary>Success or the single typed <c>cluster.*</c> failure.</summary>
    public Result Outcome { get; }

    public static ClusterOpening Opened(ClusterServer server, IEnumerable<string>? namespaces)
    {
        ArgumentNullException.ThrowIfNull(server);

        return new ClusterOpening(
            server,
            namespaces is null ? null : [.. namespaces],
            Result.Success());
    }

    /// <summary>
    /// A failure never carries a server or namespaces.
    /// </summary>
    public static ClusterOpening Failed(Error error) => new(null, null, Result.Failure(error));
}
