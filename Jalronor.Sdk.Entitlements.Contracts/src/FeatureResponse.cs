namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// One feature a plan includes.
/// </summary>
public sealed record FeatureResponse
{
    /// <summary>
    /// The feature's id, in the lowercased and snake_cased <c>product.feature</c> form
    /// <see cref="EntitlementNaming" /> writes, and the form <see cref="PlanResponse.Features" /> lists
    /// it by.
    /// </summary>
    public required string Id
    {
        // Plans list their features by this exact string, so changing how it is written breaks
        // PlanResponse.Features matching.
        get;
        init;
    }

    /// <summary>
    /// Whose feature this is: the product's name, lowercased and snake_cased. Empty for a feature a host
    /// names on its own behalf rather than one a product publishes.
    /// </summary>
    public required string Product
    {
        // For a product's feature, this matches PlanResponse.Product for the same product, so
        // readers can group plans and features by it.
        get;
        init;
    }

    /// <summary>
    /// What the <c>DescribesAttribute</c> writing the feature down carries — copied over, rather
    /// than rewritten here.
    /// </summary>
    public required string Description
    {
        get;
        init;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(FeatureResponse)} {{ {nameof(Id)} = {Id} }}";
    }
}
