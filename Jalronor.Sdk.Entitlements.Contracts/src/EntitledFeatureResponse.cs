namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// The reasons behind a tenant holding a feature, so a user can see why a screen is locked instead of
/// being told only that it is.
/// </summary>
public sealed record EntitledFeatureResponse
{
    /// <summary>
    /// Granted with the tenant's plan.
    /// </summary>
    public const string OfThePlan = "plan";

    /// <summary>
    /// Granted apart from any plan.
    /// </summary>
    public const string GrantedApart = "grant";

    /// <summary>
    /// The feature's id.
    /// </summary>
    public required string Id
    {
        get;
        init;
    }

    /// <summary>
    /// Where the feature comes from: <see cref="OfThePlan" />, <see cref="GrantedApart" />, or any
    /// other word a host attaches to a grant.
    /// </summary>
    public required string Source
    {
        // Open-ended: compare against OfThePlan and GrantedApart, but expect and keep other words
        // a host attaches.
        get;
        init;
    }

    /// <summary>
    /// The catalog ids of the plans giving the feature, when it arrives with one. Empty for a grant with
    /// no plan behind it.
    /// </summary>
    public IReadOnlyList<string> GivenBy
    {
        // Defaults to empty when no plan stands behind the grant.
        get;
        init;
    } = [];

    /// <inheritdoc />
    public override string ToString()
    {
        // For example "signing (plan)".
        return Id + " (" + Source + ")";
    }
}
