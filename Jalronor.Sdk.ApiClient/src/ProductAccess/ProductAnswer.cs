namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>What a request to the account came to: where the user then stands and, when it was
/// not taken, why, with the service's own wording.</summary>
public sealed record ProductAnswer
{
    public ProductStanding Standing { get; init; }

    public ProductRefusal? Refusal { get; init; }

    public string? Detail { get; init; }
}
