namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>What a sign-in is answered with: whose account it opened and the session that carries it.</summary>
public sealed record SignInResponse
{
    public required UserId UserId { get; init; }

    /// <summary>The bearer token later calls are made with.</summary>
    public required string AccessToken { get; init; }

    /// <summary>When the token stops being taken, if the service says.</summary>
    public DateTimeOffset? ExpiresOn { get; init; }

    /// <summary>Replaces the record's generated ToString, which would print the token itself.</summary>
    public override string ToString() => $"{nameof(SignInResponse)} {{ {nameof(UserId)} = {UserId.Value} }}";
}
