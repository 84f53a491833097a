namespace Jalronor.Sdk.Security.Authorization;

/// <summary>How far a permission reaches, each level holding the ones below it.</summary>
public enum AccessLevel
{
    None,
    Read,
    Write,
    Administer,
}
