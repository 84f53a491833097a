namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   A device that is holding a seat under a license, as the account's machines are listed for it.
/// </summary>
public sealed record MachineResponse
{
    /// <summary>
    ///   The machine as the client asked a license for it: the identifier chosen on device.
    /// </summary>
    public required string Machine { get; init; }

    /// <summary>
    ///   What the machine is called by the person who sits at it.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// This member is required, as are Machine and the three instants. An object initializer that
    /// leaves any of them out does not compile, and System.Text.Json rejects JSON that lacks them.
    /// </summary>
    public required Guid UserId { get; init; }

    /// <summary>
    ///   When this seat was first made, rather than when a token for it was.
    /// </summary>
    public required DateTimeOffset FirstSeenOn { get; init; }

    /// <summary>
    ///   When the service last lent this seat out.
    /// </summary>
    public required DateTimeOffset LastIssuedOn { get; init; }

    /// <summary>
    ///   When the seat stops being held.
    /// </summary>
    public required DateTimeOffset ExpiresOn { get; init; }

    /// <summary>
    ///   How this seat's license was issued: <c>online</c> unless it is set otherwise.
    /// </summary>
    public string? Activation { get; init; } = "online";
}
