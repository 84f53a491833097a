namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>The signed-in person, as the identity service knows them.</summary>
public sealed record CurrentUserResponse
{
    public required UserId UserId { get; init; }

    public string? Email { get; init; }

    public string? DisplayName { get; init; }

    /// <summary>What the person may do, one <c>permission:level</c> each.</summary>
    public IReadOnlyList<string> Access { get; init; } = [];
}
