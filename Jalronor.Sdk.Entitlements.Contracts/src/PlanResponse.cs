namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// One way a product ships: what a plan adds to a license, and what it publishes about itself on
/// the wire.
/// </summary>
public sealed record PlanResponse
{
    /// <summary>
    /// The catalog id every endpoint here names the plan by.
    /// </summary>
    public required string Id
    {
        // Written the way EntitlementNaming writes a *Plan member, for example "p12.enterprise";
        // AssignPlanRequest.PlanId names a plan by this.
        get;
        init;
    }

    /// <summary>
    /// Whose plan this is: the product its <c>*Plan</c> enum names — lowercased and snake_cased, the same
    /// string <see cref="FeatureResponse.Product" /> carries per feature.
    /// </summary>
    public required string Product
    {
        // The same string ProductOf gives for the plan's enum type, for example "p12" for P12Plan.
        get;
        init;
    }

    /// <summary>
    /// What the <c>DescribesAttribute</c> writing the plan down carries — copied over, rather than
    /// rewritten here, so what a plan says about itself is one line, readable where the plan is
    /// declared.
    /// </summary>
    public required string Description
    {
        get;
        init;
    }

    /// <summary>
    /// The ids of the features the plan includes, each as <see cref="FeatureResponse.Id" /> names it.
    /// </summary>
    public IReadOnlyList<string> Features
    {
        // Each entry is meant to match a FeatureResponse.Id in the catalog's Features; this type
        // does not check that. It defaults to empty for a plan with no features.
        get;
        init;
    } = [];

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(PlanResponse)} {{ {nameof(Id)} = {Id} }}";
    }
}
