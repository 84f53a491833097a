namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>The app's own way of opening what a target names.</summary>
public interface IConnector<TTarget, TOpen>
{
    Task<ConnectionAttempt<TOpen>> ConnectAsync(ConnectionRequest<TTarget> request, CancellationToken cancellationToken);

    /// <summary>Connects only to see that it can, keeping nothing open.</summary>
    Task<ConnectionAttempt<TOpen>> TestAsync(ConnectionRequest<TTarget> request, CancellationToken cancellationToken);
}
