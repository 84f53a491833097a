namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// The addresses the client talks to and the host serves.
/// </summary>
public static class EntitlementRoutes
{
    /// <summary>
    /// How every address here opens.
    /// </summary>
    public const string Prefix = "/entitlements";

    /// <summary>
    /// Merely read: what the host publishes.
    /// </summary>
    public const string CatalogSegment = "/catalog";

    /// <summary>
    /// Within a tenant: reading it and reshaping its plan.
    /// </summary>
    public const string TenantSegment = "/tenant";

    /// <summary>
    /// Within a tenant: its plan, on its own.
    /// </summary>
    public const string PlanSegment = "/plan";

    /// <summary>
    /// Within a tenant: the features it holds.
    /// </summary>
    public const string FeaturesSegment = "/features";

    /// <summary>
    /// Within a tenant: one feature, by its id.
    /// </summary>
    public const string FeatureSegment = FeaturesSegment + "/{id}";

    /// <summary>
    /// Within a tenant: the licenses it holds.
    /// </summary>
    public const string LicensesSegment = "/licenses";

    /// <summary>
    /// Within a tenant: the seats its licenses account for.
    /// </summary>
    public const string MachinesSegment = "/machines";

    /// <summary>
    /// Within a tenant: one seat of one product's license, named by the product and the machine the host
    /// keys it by.
    /// </summary>
    public const string MachineSegment = MachinesSegment + "/{product}/{machine}";

    /// <summary>
    /// Within a tenant: a license for a machine that may never reach the one that issued it.
    /// </summary>
    public const string OfflineLicensesSegment = LicensesSegment + "/offline";

    /// <summary>
    /// Within a tenant: the deactivations of its seats.
    /// </summary>
    public const string DeactivationsSegment = MachinesSegment + "/deactivations";

    /// <summary>
    /// <see cref="CatalogSegment" />, as a full address.
    /// </summary>
    public const string Catalog = Prefix + CatalogSegment;

    /// <summary>
    /// <see cref="TenantSegment" />, as a full address.
    /// </summary>
    public const string Tenant = Prefix + TenantSegment;

    /// <summary>
    /// <see cref="PlanSegment" />, as a full address.
    /// </summary>
    public const string Plan = Prefix + PlanSegment;

    /// <summary>
    /// <see cref="FeaturesSegment" />, as a full address.
    /// </summary>
    public const string Features = Prefix + FeaturesSegment;

    /// <summary>
    /// <see cref="FeatureSegment" />, as a full address.
    /// </summary>
    public const string Feature = Prefix + FeatureSegment;

    /// <summary>
    /// <see cref="LicensesSegment" />, as a full address.
    /// </summary>
    public const string Licenses = Prefix + LicensesSegment;

    /// <summary>
    /// <see cref="MachinesSegment" />, as a full address.
    /// </summary>
    public const string Machines = Prefix + MachinesSegment;

    /// <summary>
    /// <see cref="MachineSegment" />, as a full address.
    /// </summary>
    public const string Machine = Prefix + MachineSegment;

    /// <summary>
    /// <see cref="OfflineLicensesSegment" />, as a full address.
    /// </summary>
    public const string OfflineLicenses = Prefix + OfflineLicensesSegment;

    /// <summary>
    /// <see cref="DeactivationsSegment" />, as a full address.
    /// </summary>
    public const string Deactivations = Prefix + DeactivationsSegment;

    /// <summary>
    /// The address of one feature, by its id.
    /// </summary>
    /// <param name="featureId">
    /// The feature's id, exactly as written: not lower-cased nor slugged, only escaped so it sits
    /// between two slashes as a single segment.
    /// </param>
    public static string FeatureOf(string featureId)
    {
        ArgumentNullException.ThrowIfNull(featureId);
        // Empty or whitespace-only ids are refused too, since they would leave the feature segment
        // blank.
        ArgumentException.ThrowIfNullOrWhiteSpace(featureId);

        // Fills the Feature template's {id}. A '/' inside an id becomes %2F, so it stays one
        // segment; a dot, as in "p12.enterprise", is left as is.
        return Prefix + FeaturesSegment + "/" + Uri.EscapeDataString(featureId);
    }

    /// <summary>
    /// One seat of one of the tenant's licenses, in full.
    /// </summary>
    /// <param name="product">The product the license belongs to.</param>
    /// <param name="machine">The machine the host keys its seats by, exactly as written.</param>
    public static string MachineOf(string product, string machine)
    {
        ArgumentNullException.ThrowIfNull(product);
        // The same checks apply to both arguments, so neither segment of the Machine template can
        // come out blank.
        ArgumentException.ThrowIfNullOrWhiteSpace(product);

        ArgumentNullException.ThrowIfNull(machine);
        ArgumentException.ThrowIfNullOrWhiteSpace(machine);

        // Built on Machines, so it fills the Machine template's {product} and {machine} in order,
        // each escaped as one segment.
        return $"{Machines}/{Uri.EscapeDataString(product)}/{Uri.EscapeDataString(machine)}";
    }
}
