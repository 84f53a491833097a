namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>
/// One permission a product carries on its tenant's behalf.
/// </summary>
/// <remarks>
/// A permission is per tenant, not per user: a host grants each of a tenant's users their own level of
/// it, from the permissions the tenant carries.
/// </remarks>
public sealed record PermissionResponse
{
    /// <summary>
    /// The permission's id, as <see cref="EntitlementNaming" /> writes its <c>*Permission</c> enum
    /// member.
    /// </summary>
    public required string Name
    {
        // Comparisons elsewhere use this exact string, so it should stay as EntitlementNaming
        // produces it for the enum member.
        get;
        init;
    }

    /// <summary>
    /// What the <c>DescribesAttribute</c> writing the permission down carries — copied over, rather
    /// than rewritten here.
    /// </summary>
    public required string Description
    {
        get;
        init;
    }

    /// <summary>
    /// The level a tenant's user is granted when no level of its own is granted.
    /// </summary>
    public required string DefaultLevel
    {
        // A free-form string; this type does not check it against any list of levels.
        get;
        init;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{nameof(PermissionResponse)} {{ {nameof(Name)} = {Name} }}";
    }
}
