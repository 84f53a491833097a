namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>Where secrets are kept, by key: the system's keychain in the app.</summary>
public interface ISecretStore
{
    /// <summary>The secret kept under <paramref name="key"/>, or null for none.</summary>
    Task<string?> ReadAsync(string key, CancellationToken cancellationToken);

    Task WriteAsync(string key, string secret, CancellationToken cancellationToken);

    Task DeleteAsync(string key, CancellationToken cancellationToken);
}
