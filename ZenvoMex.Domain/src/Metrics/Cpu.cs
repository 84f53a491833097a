namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// A CPU amount, in millicores — the unit Kubernetes itself uses for requests, limits and
/// usage. <c>1000m</c> is one core, wherever that core lives — on the node, in a container,
/// in the metrics of either.
///
/// One unit is what makes the reserved-versus-used question a comparison rather than a
/// conversion: a node's capacity, its pods' reservation and its pods' use are each the
/// same quantity.
/// </summary>
public readonly record struct Cpu : IComparable<Cpu>, IEquatable<Cpu>
{
    /// <summary>No CPU — a node with nothing reserved, or a stopped pod.</summary>
    public static Cpu Zero { get; } = new(0);

    /// <summary>
    /// The constructor skips the negative check, so the + operator and Zero can build values
    /// without going through FromMillicores; every public way in from outside still starts at zero
    /// or above.
    /// </summary>
    private Cpu(long millicores) => Millicores = millicores;

    /// <summary>The amount, in millicores.</summary>
    public long Millicores { get; }

    /// <summary>Creates an amount from millicores.</summary>
    /// <param name="millicores">The amount. Zero is valid; a negative amount is not an amount.</param>
    /// <returns>The amount.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="millicores"/> is negative.</exception>
    public static Cpu FromMillicores(long millicores)
    {
        // Rejecting negatives here keeps every amount built from cluster data at zero or more,
        // which the comparison operators and RatioOf rely on to read as plain quantities.
        ArgumentOutOfRangeException.ThrowIfNegative(millicores);

        // Equality, ordering and hashing all compare Millicores alone, so 1000m built twice is one
        // value, for example as a dictionary key.
        return new Cpu(millicores);
    }

    /// <summary>Adds two amounts — for a reservation summed across the pods on one node.</summary>
    /// <param name="left">One amount.</param>
    /// <param name="right">The other.</param>
    /// <returns>Their sum.</returns>
    public static Cpu operator +(Cpu left, Cpu right) => new(left.Millicores + right.Millicores);

    /// <summary>Whether one amount is smaller than the other.</summary>
    public static bool operator <(Cpu left, Cpu right) => left.Millicores < right.Millicores;

    /// <summary>Whether one amount is greater than the other.</summary>
    public static bool operator >(Cpu left, Cpu right) => left.Millicores > right.Millicores;

    /// <summary>Whether one amount is smaller than, or equal to, the other.</summary>
    public static bool operator <=(Cpu left, Cpu right) => left.Millicores <= right.Millicores;

    /// <summary>Whether one amount is greater than, or equal to, the other.</summary>
    public static bool operator >=(Cpu left, Cpu right) => left.Millicores >= right.Millicores;

    /// <summary>
    /// How much of <paramref name="whole"/> this is — <c>null</c> when there is no whole,
    /// because a ratio of nothing is not zero, it is unknown.
    /// </summary>
    /// <param name="whole">The denominator of the ratio.</param>
    /// <returns>The fraction, or <c>null</c> when <paramref name="whole"/> is zero.</returns>
    public double? RatioOf(Cpu whole) =>
        whole.Millicores is 0 ? null : (double)Millicores / whole.Millicores;

    /// <inheritdoc />
    public int CompareTo(Cpu other) => Millicores.CompareTo(other.Millicores);

    /// <inheritdoc />
    public override int GetHashCode() => Millicores.GetHashCode();

    /// <inheritdoc />
    public bool Equals(Cpu other) => Millicores == other.Millicores;
}
