namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Why a request to the account was not taken.</summary>
public enum ProductRefusal
{
    Refused,
    Unreachable,
    InvalidCredential,
}
