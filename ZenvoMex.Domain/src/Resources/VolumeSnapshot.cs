namespace ZenvoMex.Domain.Resources;

/// <summary>One PersistentVolume, joined with its PersistentVolumeClaim when it is bound.</summary>
/// <param name="Phase">
/// The claim phase when a claim is bound — claims usually write their condition
/// reason there — otherwise the volume's own.
/// </param>
public sealed record VolumeSnapshot : ResourceSnapshot
{
    /// <summary>
    /// The claim's or the volume's phase can land here, so expect either kind's values.
    /// </summary>
    public required string Phase { get; init; }
}
