namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   What a client is given: a signed token for the machine it asked about.
/// </summary>
public sealed record LicenseResponse
{
    public required string Token { get; init; }

    public override string ToString()
    {
        // Replaces the record's generated ToString, which would print the token itself. Only its
        // length shows.
        return $"{nameof(LicenseResponse)} {{ {nameof(Token)} = ({Token.Length} chars) }}";
    }
}
