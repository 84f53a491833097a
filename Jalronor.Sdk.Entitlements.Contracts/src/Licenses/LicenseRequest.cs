namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   What a client asks for a license with: the product it runs as, the machine it runs on and a nonce
///   of its own.
/// </summary>
public sealed record LicenseRequest
{
    /// <summary>
    ///   The longest Machine may be, in characters.
    /// </summary>
    public const int MachineMaxLength = 128;

    /// <summary>
    ///   The longest MachineName may be, in characters.
    /// </summary>
    public const int MachineNameMaxLength = 100;

    /// <summary>
    ///   The smallest and longest a nonce may be, in bytes.
    /// </summary>
    public const int NonceMinBytes = 16;
    public const int NonceMaxBytes = 64;

    /// <summary>
    /// Every member is nullable, so a request missing any of them still reads. The length and nonce
    /// bounds above are not checked by this record.
    /// </summary>
    public string? Product { get; init; }

    public string? Machine { get; init; }

    /// <summary>
    ///   What a machine is called by the person who sits at it. Presentation, not identity.
    /// </summary>
    public string? MachineName { get; init; }

    public string? Nonce { get; init; }
}
