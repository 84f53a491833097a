namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>What a person signs in with.</summary>
public sealed record SignInRequest
{
    public required string Email { get; init; }

    public required string Password { get; init; }

    /// <summary>Replaces the record's generated ToString, which would print the password.</summary>
    public override string ToString() => $"{nameof(SignInRequest)} {{ {nameof(Email)} = {Email} }}";
}
