namespace ZenvoMex.Application.Clusters;

/// <summary>What opening a context found, and what gives it back.</summary>
/// <remarks>
/// Disposable, because <see cref="OpenCluster.Server" /> is a connection that has to be given back.
/// </remarks>
public sealed class OpenCluster : IAsyncDisposable
{
    /// <summary>
    /// Nulled when the connection is given back, which is how a second dispose knows there is
    /// nothing left to do.
    /// </summary>
    private Func<ValueTask>? _letGo;

    public OpenCluster(ClusterServer server, IReadOnlyList<string> namespaces, Func<ValueTask> letGo)
    {
        ArgumentNullException.ThrowIfNull(server);

        Server = server;
        Namespaces = namespaces;
        _letGo = letGo;
    }

    /// <summary>Even one already open.</summary>
    ///
    /// <returns>The server, connected, authenticated, and identified.</returns>
    public ClusterServer Server { get; }

    /// <summary>Completing what was typed against what the cluster has.</summary>
    ///
    /// <returns>The namespaces the cluster has.</returns>
    public IReadOnlyList<string> Namespaces { get; }

    /// <summary>
    /// Exactly once, so racing it against someone giving the connection back gives it back once.
    /// </summary>
    /// 
    /// <returns>The giving back, or a completed task when it was already done.</returns>
    public ValueTask DisposeAsync()
    {
        // The swap is atomic, so of two racing disposals only one gets the delegate and runs it;
        // the rest see null and complete at once.
        return Interlocked.Exchange(ref _letGo, null)?.Invoke() ?? ValueTask.CompletedTask;
    }
}
