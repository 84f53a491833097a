using System.Collections.Concurrent;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>Secrets kept only as long as this store lives.</summary>
public sealed class InMemorySecretStore : ISecretStore
{
    readonly ConcurrentDictionary<string, string> _secrets = new(StringComparer.Ordinal);

    public Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_secrets.TryGetValue(key, out var secret) ? secret : null);
    }

    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(secret);
        _secrets[key] = secret;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _secrets.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
