using Jalronor.Sdk.Security.Signatures;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The keys a license must be signed with to be taken.</summary>
/// <remarks>No key is held, and none can be set from settings or the environment: every license
/// is refused.</remarks>
public sealed class ProductLicenseOptions
{
    public TrustedKeys Trusted() => TrustedKeys.None;
}
