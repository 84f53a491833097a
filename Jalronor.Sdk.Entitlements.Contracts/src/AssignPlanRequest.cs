namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// Puts a tenant on one of a product's plans, named by the plan's catalog id. <c>null</c> asks for the
/// product's default plan, which is how a tenant is meant to start out.
/// </summary>
public sealed record AssignPlanRequest
{
    /// <summary>
    /// The catalog id of the plan to assign the tenant to, or <c>null</c> for the product's default
    /// plan.
    /// </summary>
    public string? PlanId
    {
        // Null asks for the default plan rather than marking a missing value; a JSON body that
        // leaves the member out reads the same way.
        get;
        init;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(AssignPlanRequest)} {{ {nameof(PlanId)} = {PlanId} }}";
    }
}
