using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Tunnels.Ssh;

namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>
/// Keeps the open connections by project: gathers a target's secrets, opens its tunnel when it
/// has one, asks the connector, and closes what it opened.
/// </summary>
public sealed class ConnectionLifecycle<TTarget, TOpen>
    where TTarget : IConnectionTarget
{
    readonly IConnector<TTarget, TOpen> _connector;
    readonly ISshTunnels _tunnels;
    readonly SavedProjectSecrets _secrets;
    readonly Dictionary<SavedProjectId, (TOpen Open, ISshTunnel? Tunnel)> _open = [];
    readonly SemaphoreSlim _gate = new(1, 1);

    public ConnectionLifecycle(IConnector<TTarget, TOpen> connector, ISshTunnels tunnels, SavedProjectSecrets secrets)
    {
        ArgumentNullException.ThrowIfNull(connector);
        ArgumentNullException.ThrowIfNull(tunnels);
        ArgumentNullException.ThrowIfNull(secrets);
        _connector = connector;
        _tunnels = tunnels;
        _secrets = secrets;
    }

    /// <summary>Opens <paramref name="target"/> as project <paramref name="id"/>, closing what was open under it.</summary>
    public async Task<ConnectionAttempt<TOpen>> OpenAsync(SavedProjectId id, TTarget target, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(target);
        await CloseAsync(id, cancellationToken).ConfigureAwait(false);
        var secrets = await _secrets.ReadAsync(id, target.SecretsNeeded.Concat(target.SecretsOptional), cancellationToken)
            .ConfigureAwait(false);
        if (target.SecretsNeeded.FirstOrDefault(name => !secrets.ContainsKey(name)) is { } missing)
            return ConnectionAttempt<TOpen>.Refused(ConnectionRefusal.Because(ConnectionRefusalReason.SecretMissing, missing));
        var attempt = await ConnectAsync(target, secrets, test: false, cancellationToken).ConfigureAwait(false);
        if (attempt.Attempt.IsReached)
        {
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try { _open[id] = (attempt.Attempt.Reached, attempt.Tunnel); }
            finally { _gate.Release(); }
        }
        return attempt.Attempt;
    }

    /// <summary>Closes what is open as project <paramref name="id"/>; nothing when nothing is.</summary>
    public async Task CloseAsync(SavedProjectId id, CancellationToken cancellationToken)
    {
        (TOpen Open, ISshTunnel? Tunnel) open;
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!_open.Remove(id, out open))
                return;
        }
        finally { _gate.Release(); }
        if (open.Open is IAsyncDisposable disposable)
            await disposable.DisposeAsync().ConfigureAwait(false);
        else if (open.Open is IDisposable plain)
            plain.Dispose();
        if (open.Tunnel is not null)
            await open.Tunnel.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>Connects to <paramref name="target"/> with the given secrets only to see that it can.</summary>
    public async Task<ConnectionAttempt<TOpen>> TestAsync(
        TTarget target, IReadOnlyDictionary<string, string> secrets, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(secrets);
        var attempt = await ConnectAsync(target, secrets, test: true, cancellationToken).ConfigureAwait(false);
        if (attempt.Tunnel is not null)
            await attempt.Tunnel.DisposeAsync().ConfigureAwait(false);
        return attempt.Attempt;
    }

    async Task<(ConnectionAttempt<TOpen> Attempt, ISshTunnel? Tunnel)> ConnectAsync(
        TTarget target, IReadOnlyDictionary<string, string> secrets, bool test, CancellationToken cancellationToken)
    {
        ISshTunnel? tunnel = null;
        if (target.Tunnel is { } settings)
        {
            try
            {
                tunnel = await _tunnels.OpenAsync(SshTunnelOptions.Of(settings, secrets), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception failure) when (failure is not OperationCanceledException)
            {
                return (ConnectionAttempt<TOpen>.Refused(
                    ConnectionRefusal.Because(ConnectionRefusalReason.TunnelFailed, failure.Message)), null);
            }
        }
        var request = new ConnectionRequest<TTarget> { Target = target, Secrets = secrets, Tunnel = tunnel };
        try
        {
            var attempt = test
                ? await _connector.TestAsync(request, cancellationToken).ConfigureAwait(false)
                : await _connector.ConnectAsync(request, cancellationToken).ConfigureAwait(false);
            if (!attempt.IsReached && tunnel is not null)
            {
                await tunnel.DisposeAsync().ConfigureAwait(false);
                tunnel = null;
            }
            return (attempt, tunnel);
        }
        catch
        {
            if (tunnel is not null)
                await tunnel.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
}
