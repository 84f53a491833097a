using Jalronor.Sdk.Desktop.Connections;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The cluster open in this window, shared by the welcome and cluster screens of one scope: its
/// connection, the namespace in use, the refusal the welcome screen is to say, and whether the
/// first screen has been shown.
/// </summary>
public sealed class ClusterSession
{
    private readonly Lock _gate = new();
    private RefusedConnection? _refused;

    /// <summary>Raised when the connection or the namespace in use changes.</summary>
    public event Action? Changed;

    /// <summary>The open cluster; null while none is.</summary>
    public ClusterConnection? Connection { get; private set; }

    /// <summary>The namespace in use in the open cluster.</summary>
    public string? Namespace { get; private set; }

    /// <summary>Whether a first screen has been shown in this window, so the next one is no opening.</summary>
    public bool FirstScreenShown { get; private set; }

    /// <summary>Takes the connection reached as the open cluster, on its first namespace.</summary>
    public void Open(ClusterConnection connection)
    {
        ArgumentNullException.ThrowIfNull(connection);
        lock (_gate)
        {
            Connection = connection;
            Namespace = connection.InitialNamespace;
        }
        Changed?.Invoke();
    }

    /// <summary>Forgets the open cluster.</summary>
    public void Close()
    {
        lock (_gate)
        {
            Connection = null;
            Namespace = null;
        }
        Changed?.Invoke();
    }

    /// <summary>Switches the open cluster to the namespace named.</summary>
    public void Use(string name)
    {
        lock (_gate)
        {
            Namespace = name;
        }
        Changed?.Invoke();
    }

    /// <summary>Keeps a refused connection for the welcome screen to say.</summary>
    public void Refuse(string context, ConnectionRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        lock (_gate)
        {
            _refused = new RefusedConnection { Context = context, Refusal = refusal };
        }
    }

    /// <summary>The refusal kept, once: taking it forgets it.</summary>
    public RefusedConnection? TakeRefusal()
    {
        lock (_gate)
        {
            var refused = _refused;
            _refused = null;
            return refused;
        }
    }

    /// <summary>Marks the first screen as shown.</summary>
    public void ShowTheFirstScreen() => FirstScreenShown = true;
}
