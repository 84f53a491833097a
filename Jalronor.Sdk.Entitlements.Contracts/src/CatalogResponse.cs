namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// Everything a host publishes about its entitlements.
/// </summary>
/// <remarks>
/// <para>
/// The same shape whichever way it is produced. A catalog composed in memory is built from the types the
/// host uses — the plans, the features, the permissions of each product compiled into the deployment —
/// with <see cref="Source" /> set to <see cref="Memory" /> and <see cref="PublishedOn" /> left empty. A
/// catalog loaded from what the host published has <see cref="Source" /> set to <see cref="Published" />
/// and <see cref="PublishedOn" /> set to when the host published it. A reader that needs the published
/// value looks at <see cref="Source" />.
/// </para>
/// </remarks>
public sealed record CatalogResponse
{
    /// <summary>
    /// <see cref="Source" /> for a catalog composed in memory, with nothing published behind it.
    /// </summary>
    public const string Memory = "memory";

    /// <summary>
    /// <see cref="Source" /> for a catalog loaded from what the host published.
    /// </summary>
    public const string Published = "published";

    /// <summary>
    /// Every product the host composes, each with its plans.
    /// </summary>
    public IReadOnlyList<ProductResponse> Products
    {
        // Every list here defaults to empty, so a catalog built or read without one of them still
        // has a list to count.
        get;
        init;
    } = [];

    /// <summary>
    /// Every plan of every product the host composes, in one list. The same plans
    /// <see cref="Products" /> groups, for a reader that wants them all and not the grouping. Order is
    /// <see cref="Products" />'-flattened.
    /// </summary>
    public IReadOnlyList<PlanResponse> Plans
    {
        // These are the plans already under Products; whoever builds a catalog fills both and
        // keeps them in the same order.
        get;
        init;
    } = [];

    /// <summary>
    /// Every feature of every product the host composes, each under its
    /// <see cref="FeatureResponse.Id" />, in one list regardless of which product holds it.
    /// </summary>
    public IReadOnlyList<FeatureResponse> Features
    {
        get;
        init;
    } = [];

    /// <summary>
    /// Every role the host carries, under the <see cref="RoleResponse.Name" /> a token's <c>roles</c>
    /// claim carries one of.
    /// </summary>
    public IReadOnlyList<RoleResponse> Roles
    {
        get;
        init;
    } = [];

    /// <summary>
    /// Every permission the host carries on its tenant's behalf, under its
    /// <see cref="PermissionResponse.Name" />.
    /// </summary>
    public IReadOnlyList<PermissionResponse> Permissions
    {
        get;
        init;
    } = [];

    /// <summary>
    /// The name of the role the host grants its tenant's owner: the <see cref="RoleResponse.Name" /> of
    /// one of its <see cref="Roles" />.
    /// </summary>
    public string OwnerRole
    {
        // Empty until set, and nothing in this type checks that it names one of the Roles.
        get;
        init;
    } = string.Empty;

    /// <summary>
    /// Where this catalog came from: <see cref="Memory" /> or <see cref="Published" />.
    /// </summary>
    public string Source
    {
        // Defaults to Memory, so a loader has to set Published itself or its catalog reads as
        // composed in memory.
        get;
        init;
    } = Memory;

    /// <summary>
    /// When the host published what this catalog is a load of, or absent when there is none.
    /// </summary>
    public DateTimeOffset? PublishedOn
    {
        // Null unless set; this type does not tie it to Source, so a reader checks Source before
        // trusting it.
        get;
        init;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Counts only, never the contents, so a logged catalog stays one short line.
        return $"{nameof(CatalogResponse)} {{ {nameof(Products)} = {Products.Count}, {nameof(Plans)} = {Plans.Count}, {nameof(Features)} = {Features.Count}, {nameof(Roles)} = {Roles.Count}, {nameof(Permissions)} = {Permissions.Count} }}";
    }
}
