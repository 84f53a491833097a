namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One persistent volume and its bound claim, when it has one.
/// </summary>
public sealed record VolumeInspection
{
    /// <summary>
    /// Volume name.
    /// </summary>
    public required string Name
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Volume lifecycle phase.
    /// </summary>
    public required string Phase
    {
        get;
        // Kept as a plain string, so any phase the cluster reports passes through unchanged.
        init => field = value;
    }

    /// <summary>
    /// Namespace of the bound claim. Empty when unbound.
    /// </summary>
    public string ClaimNamespace
    {
        get;
        // Set together with Claim: both are empty when the volume is unbound, so test either one
        // for binding.
        init => field = value;
    }

    /// <summary>
    /// Name of the bound claim. Empty when unbound.
    /// </summary>
    public string Claim
    {
        get;
        init => field = value;
    }
}
