namespace Jalronor.Sdk.ApiClient.Sessions;

/// <summary>Keeps the one API session of this machine between runs.</summary>
public interface IApiSessionStore
{
    /// <summary>The kept session; <c>null</c> when none is kept or it cannot be read.</summary>
    Task<ApiSession?> ReadAsync(CancellationToken cancellationToken);

    Task WriteAsync(ApiSession session, CancellationToken cancellationToken);

    Task ClearAsync(CancellationToken cancellationToken);
}
