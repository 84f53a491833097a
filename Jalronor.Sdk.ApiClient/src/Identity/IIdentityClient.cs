using Jalronor.Sdk.ApiClient.Results;
using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.Identity;

/// <summary>The identity side of the API: signing in and out, and the signed-in person.</summary>
public interface IIdentityClient
{
    /// <summary>Signs in and, on success, keeps the session the API opened.</summary>
    Task<ApiResult<SignInResponse>> SignInAsync(SignInRequest request, CancellationToken cancellationToken);

    Task<ApiResult> ResendEmailVerificationAsync(CancellationToken cancellationToken);

    /// <summary>Ends the session at the API and lets go of the kept one whatever the API answered.</summary>
    Task<ApiResult> SignOutAsync(CancellationToken cancellationToken);

    Task<ApiResult<CurrentUserResponse>> MeAsync(CancellationToken cancellationToken);
}
