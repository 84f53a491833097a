namespace ZenvoMex.Domain.Resources;

/// <summary>
/// What can be said about how far a workload may be scaled.
/// </summary>
/// <remarks>
/// A scaler's range runs from at least one and never ends lower than it starts, nor above a
/// thousand; a pair of bounds that breaks any of this names no range.
/// </remarks>
public sealed record AutoscalerBounds
{
    /// <summary>
    /// The bottom of every sensible range.
    /// </summary>
    public const int Fewest = 1;

    /// <summary>
    /// Private, so every instance passes through Of's checks.
    /// </summary>
    private AutoscalerBounds(int least, int most)
    {
        Least = least;
        Most = most;
    }

    /// <summary>
    /// The fewest workloads the scaler will settle for.
    /// </summary>
    public int Least { get; }

    /// <summary>
    /// The most it will reach for.
    /// </summary>
    public int Most { get; }

    /// <summary>
    /// The bounds when they amount to a range, or nothing when they do not.
    /// </summary>
    public static AutoscalerBounds? Of(int least, int most)
    {
        // Any one failed check gives nothing: Of(0, 5), Of(3, 2) and Of(1, 1001) all return null,
        // while Of(5, 5) is a range of one.
        if (least < Fewest || least > most || most > Replicas.Most)
            return null;

        return new AutoscalerBounds(least, most);
    }
}
