namespace Jalronor.Sdk.ApiClient.Sessions;

/// <summary>The session a sign-in opened: the bearer token later calls are made with.</summary>
public sealed record ApiSession
{
    public required string AccessToken { get; init; }

    public DateTimeOffset? ExpiresOn { get; init; }

    /// <summary>Replaces the record's generated ToString, which would print the token itself.</summary>
    public override string ToString() => $"{nameof(ApiSession)} {{ {nameof(ExpiresOn)} = {ExpiresOn} }}";
}
