using Jalronor.Sdk.ApiClient.Results;
using Jalronor.Sdk.ApiClient.Sessions;
using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.Identity;

/// <summary>The identity side of the API over HTTP, at <see cref="IdentityRoutes"/>.</summary>
public sealed class IdentityClient : IIdentityClient
{
    private readonly HttpClient _http;
    private readonly IApiSessionStore _sessions;

    public IdentityClient(HttpClient http, IApiSessionStore sessions)
    {
        ArgumentNullException.ThrowIfNull(http);
        ArgumentNullException.ThrowIfNull(sessions);
        _http = http;
        _sessions = sessions;
    }

    /// <inheritdoc />
    public async Task<ApiResult<SignInResponse>> SignInAsync(SignInRequest request,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        var result = await ApiCalls.SendAsync<SignInResponse>(_http, _sessions, HttpMethod.Post,
            IdentityRoutes.SignIn, request, cancellationToken).ConfigureAwait(false);
        if (result is { IsSuccess: true, Value: { } opened })
            await _sessions.WriteAsync(new ApiSession { AccessToken = opened.AccessToken, ExpiresOn = opened.ExpiresOn },
                cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <inheritdoc />
    public Task<ApiResult> ResendEmailVerificationAsync(CancellationToken cancellationToken) =>
        ApiCalls.SendAsync(_http, _sessions, HttpMethod.Post, IdentityRoutes.EmailVerification, null,
            cancellationToken);

    /// <inheritdoc />
    public async Task<ApiResult> SignOutAsync(CancellationToken cancellationToken)
    {
        var result = await _sessions.ReadAsync(cancellationToken).ConfigureAwait(false) is null
            ? new ApiResult()
            : await ApiCalls.SendAsync(_http, _sessions, HttpMethod.Post, IdentityRoutes.SignOut, null,
                cancellationToken).ConfigureAwait(false);
        await _sessions.ClearAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <inheritdoc />
    public Task<ApiResult<CurrentUserResponse>> MeAsync(CancellationToken cancellationToken) =>
        ApiCalls.SendAsync<CurrentUserResponse>(_http, _sessions, HttpMethod.Get, IdentityRoutes.Me, null,
            cancellationToken);
}
