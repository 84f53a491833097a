/*
 * Adapts MAUI's ISecureStorage to ISecretStore, checking cancellation before each call and passing
 * keys and secrets through unchanged.
 */
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Storage;

/// <inheritdoc />
public sealed class MauiSecretStore : ISecretStore
{

    /// <summary>
    /// Injected storage; the constructor rejects null.
    /// </summary>
    private readonly ISecureStorage _storage;

    /// <summary>
    /// Stores secrets in the platform's secret storage, Keychain on macOS.
    /// </summary>
    public MauiSecretStore(ISecureStorage storage)
    {
        ArgumentNullException.ThrowIfNull(storage);

        _storage = storage;
    }

    /// <inheritdoc />
    public Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        // The token is only checked here; the storage call itself takes no token.
        cancellationToken.ThrowIfCancellationRequested();

        return _storage.GetAsync(key);
    }

    /// <inheritdoc />
    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return _storage.SetAsync(key, secret);
    }

    /// <inheritdoc />
    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Removal is synchronous, so an already completed task is returned.
        _storage.Remove(key);
        return Task.CompletedTask;
    }

}
