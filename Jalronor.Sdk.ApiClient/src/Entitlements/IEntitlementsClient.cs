using Jalronor.Sdk.ApiClient.Results;
using Jalronor.Sdk.Entitlements.Contracts.Licenses;

namespace Jalronor.Sdk.ApiClient.Entitlements;

/// <summary>The entitlements side of the API: the license of this machine.</summary>
public interface IEntitlementsClient
{
    Task<ApiResult<LicenseResponse>> LicenseAsync(LicenseRequest request, CancellationToken cancellationToken);
}
