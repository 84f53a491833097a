namespace ZenvoMex.Application.Clusters;

/// <summary>
/// The server a context points at, as the cluster described it.
/// </summary>
public sealed record ClusterServer
{
    /// <summary>API server address, for example <c>https://aks.example:443</c>.</summary>
    public required string Address { get; init; }

    /// <summary>Version the server reports.</summary>
    public required string Version { get; init; }

    /// <summary>Platform the server was built for, for example <c>linux/amd64</c>.</summary>
    public required string Platform { get; init; }

    /// <summary>Build date; absent where the cluster does not report one.</summary>
    public required DateTimeOffset? BuildDate { get; init; }
}
