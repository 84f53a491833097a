using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.ApiClient.Sessions;

/// <summary>Keeps the API session as JSON in the host's <see cref="ISecretStore"/>, under one key.</summary>
/// <remarks>A secret that cannot be read as a session reads as no session.</remarks>
public sealed class SecretApiSessionStore : IApiSessionStore
{
    private readonly ISecretStore _secrets;
    private readonly string _key;

    /// <exception cref="ArgumentNullException">A required argument is <see langword="null"/>.</exception>
    public SecretApiSessionStore(ISecretStore secrets, string key)
    {
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        _secrets = secrets;
        _key = key;
    }

    /// <inheritdoc />
    public async Task<ApiSession?> ReadAsync(CancellationToken cancellationToken)
    {
        if (await _secrets.ReadAsync(_key, cancellationToken).ConfigureAwait(false) is not { } secret)
            return null;
        try
        {
            return JsonSerializer.Deserialize<ApiSession>(secret, ApiCalls.Format) is { AccessToken.Length: > 0 } session
                ? session
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public Task WriteAsync(ApiSession session, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(session);
        return _secrets.WriteAsync(_key, JsonSerializer.Serialize(session, ApiCalls.Format), cancellationToken);
    }

    /// <inheritdoc />
    public Task ClearAsync(CancellationToken cancellationToken) => _secrets.DeleteAsync(_key, cancellationToken);
}
