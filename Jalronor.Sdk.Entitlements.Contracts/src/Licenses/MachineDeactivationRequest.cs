namespace Jalronor.Sdk.Entitlements.Contracts.Licenses;

/// <summary>
///   What a client names when it deactivates a seat: the product the seat holds, and the code the
///   license handed the client when it was activated.
/// </summary>
public sealed record MachineDeactivationRequest
{
    /// <summary>
    /// Both members are nullable, so a request missing either still reads. Nothing in this record
    /// checks them.
    /// </summary>
    public string? Product { get; init; }

    /// <summary>
    ///   The code that was handed to the client when this machine was activated.
    /// </summary>
    public string? DeactivationCode { get; init; }
}
