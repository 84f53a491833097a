namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// A workload's declared floor and ceiling, with the <see cref="Refusal"/> that explains an
/// absent bound the runtime will not look for.  There is deliberately no placeholder value:
/// a floor or ceiling the controller does not declare is <em>absent</em>, and the dashboard
/// blanks the corresponding edit cell rather than inventing a number.
/// </summary>
public sealed record AutoscalerBoundsView
{
    /// <summary>
    /// Null means no declared bound, never a default; nothing here keeps Least at or below Most.
    /// </summary>
    public int? Least { get; init; }
    public int? Most { get; init; }
    public WorkloadRefusal? Refusal { get; init; }
}
