namespace ZenvoMex.Contracts.Logs;

/// <summary>
/// A <c>WorkloadPodsCapped</c> event — more pods ran than the screen follows, so <c>Shown</c> of
/// <c>Total</c> are streamed and the rest noted.
/// </summary>
public sealed record WorkloadPodsCapped : WorkloadLogEvent
{
    /// <summary>The pods whose logs are merged into the stream.</summary>
    public required int Shown { get; init; }

    /// <summary>The pods the spec actually runs.</summary>
    public required int Total { get; init; }

    /// <summary>Whether <see cref="Total"/> exceeds <see cref="Shown"/> — there was a limit to honour.</summary>
    public bool IsCapped => Total > Shown;
}
