using Jalronor.Sdk.ApiClient.Results;
using Jalronor.Sdk.ApiClient.Sessions;
using Jalronor.Sdk.Entitlements.Contracts;
using Jalronor.Sdk.Entitlements.Contracts.Licenses;

namespace Jalronor.Sdk.ApiClient.Entitlements;

/// <summary>The entitlements side of the API over HTTP, at <see cref="EntitlementRoutes"/>.</summary>
public sealed class EntitlementsClient : IEntitlementsClient
{
    private readonly HttpClient _http;
    private readonly IApiSessionStore _sessions;

    public EntitlementsClient(HttpClient http, IApiSessionStore sessions)
    {
        ArgumentNullException.ThrowIfNull(http);
        ArgumentNullException.ThrowIfNull(sessions);
        _http = http;
        _sessions = sessions;
    }

    /// <inheritdoc />
    public Task<ApiResult<LicenseResponse>> LicenseAsync(LicenseRequest request,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return ApiCalls.SendAsync<LicenseResponse>(_http, _sessions, HttpMethod.Post, EntitlementRoutes.Licenses,
            request, cancellationToken);
    }
}
