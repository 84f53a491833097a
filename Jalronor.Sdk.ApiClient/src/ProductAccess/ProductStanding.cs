namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Where the user stands with the product.</summary>
public enum ProductStanding
{
    /// <summary>Not decided yet: nothing has been asked.</summary>
    Checking,
    SignedOut,
    Entitled,
    NonCommercial,
    NotEntitled,
    Unverified,
    MachineLimitReached,
    Unreachable,
}
