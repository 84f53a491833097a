using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>A license kept on the machine: the token as it came, and the account it came for
/// when it came from the API.</summary>
public sealed record KeptLicense
{
    public required string Token { get; init; }

    public CurrentUserResponse? Person { get; init; }

    /// <summary>Replaces the record's generated ToString, which would print the token itself.</summary>
    public override string ToString() => $"{nameof(KeptLicense)} {{ {nameof(Token)} = ({Token.Length} chars) }}";
}
