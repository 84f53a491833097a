using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>A role with its access: one role API answers "show this role" and "load for editing" alike.</summary>
public sealed record RoleResponse
{
    /// <summary>The role's name.</summary>
    public required string Id { get; init; }

    /// <summary>What the role is for.</summary>
    public required string Description { get; init; }

    /// <summary>What the role grants, permission by permission.</summary>
    public IReadOnlyList<RoleAccessResponse> Access { get; init; } = [];

    /// <summary>The role's type and name.</summary>
    public override string ToString() => $"RoleResponse {{ Id = {Id} }}";
}

/// <summary>One access made on a role, in its directory's words.</summary>
public sealed record RoleAccessResponse
{
    /// <summary>The permission made on the role.</summary>
    public required string Permission { get; init; }

    /// <summary>The level of that permission the role gives.</summary>
    public required string Level { get; init; }

    /// <summary><c>permission:level</c> — one access in one word.</summary>
    public override string ToString() => $"{Permission}:{Level}";
}

/// <summary>A product a plan may come from — the header of a plan.</summary>
public sealed record ProductResponse
{
    /// <summary>The product's name; a plan's product is the name of this.</summary>
    public required string Id { get; init; }

    /// <summary>The product's default plan, if it has one.</summary>
    public string? DefaultPlan { get; init; }

    /// <summary>Whether the product only comes in bundles.</summary>
    public bool IsBundle { get; init; }

    /// <summary>The product's type and name.</summary>
    public override string ToString() => $"ProductResponse {{ Id = {Id} }}";
}

/// <summary>Everything one holder is entitled to: the plans it holds and the features those give.</summary>
public sealed record TenantEntitlementResponse
{
    /// <summary>The plans the holder holds, one per product.</summary>
    public IReadOnlyList<TenantPlanResponse> Plans { get; init; } = [];

    /// <summary>The features the holder holds, each with the plan it came from.</summary>
    public IReadOnlyList<EntitledFeatureResponse> Features { get; init; } = [];

    /// <summary>The plan the holder holds of a product, if it holds one.</summary>
    public TenantPlanResponse? PlanOf(string product)
    {
        // A null product throws rather than returning null, so a null result always means no plan
        // of that product is held.
        ArgumentNullException.ThrowIfNull(product);
        // Ordinal comparison is case-sensitive, so "Pro" and "pro" are different products. If
        // several plans share a product, the first in list order wins.
        return Plans.FirstOrDefault(plan => string.Equals(plan.Product, product, System.StringComparison.Ordinal));
    }

    /// <summary>The plan the holder holds to have a feature, if its plans reach it at all.</summary>
    public TenantPlanResponse? PlanGiving(string featureId)
    {
        ArgumentNullException.ThrowIfNull(featureId);
        // Only the first feature with this id is looked at; any later duplicates are ignored.
        var by = Features.FirstOrDefault(held => string.Equals(held.Id, featureId, System.StringComparison.Ordinal));
        // Only the first plan named in GivenBy is used, even when several plans give the feature.
        // The result is null when the feature is not held, or when GivenBy is empty or starts with
        // null.
        if (by?.GivenBy.FirstOrDefault() is not { } planId) return null;

        // A plan whose PlanId is null never matches here. The result is also null when the giving
        // plan is not among Plans.
        return Plans.FirstOrDefault(plan => string.Equals(plan.PlanId, planId, System.StringComparison.Ordinal));
    }

    /// <summary>The type with the number of plans and features held.</summary>
    public override string ToString() => $"TenantEntitlementResponse {{ Plans = {Plans.Count}, Features = {Features.Count} }}";
}

/// <summary>One plan a tenant holds.</summary>
public sealed record TenantPlanResponse
{
    /// <summary>The product whose plan this is.</summary>
    public required string Product { get; init; }

    /// <summary>The plan held, if one is named.</summary>
    public string? PlanId { get; init; }

    /// <summary>When the plan becomes effective; absent when the tenant is always entitled to it.</summary>
    public DateTimeOffset? StartsOn { get; init; }

    /// <summary>When the plan ends; absent when the tenant keeps it for ever.</summary>
    public DateTimeOffset? EndsOn { get; init; }

    /// <summary>The type with the product and the plan held.</summary>
    public override string ToString() => $"TenantPlanResponse {{ Product = {Product}, PlanId = {PlanId} }}";
}
