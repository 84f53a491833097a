namespace ZenvoMex.Domain.Metrics;

/// <summary>
/// A memory amount, in bytes — the unit Kubernetes itself uses for requests, limits and
/// usage. <c>67108864</c> is 64 MiB, wherever that memory lives: on the node, in a
/// container, in the metrics of either.
///
/// One unit is what makes the reserved-versus-used question a comparison rather than a
/// conversion: a node's capacity, its pods' reservation and its pods' use are each the
/// same quantity.
/// </summary>
public readonly record struct Memory : IComparable<Memory>, IEquatable<Memory>
{
    /// <summary>No memory — a node with nothing reserved, or a stopped pod.</summary>
    public static Memory Zero { get; } = new(0);

    /// <summary>
    /// The constructor skips the negative check, so the + operator and Zero can build values
    /// without going through FromBytes; every public way in from outside still starts at zero or
    /// above.
    /// </summary>
    private Memory(long bytes) => Bytes = bytes;

    /// <summary>The amount, in bytes.</summary>
    public long Bytes { get; }

    /// <summary>Creates an amount from bytes.</summary>
    /// <param name="bytes">The amount. Zero is valid; a negative amount is not an amount.</param>
    /// <returns>The amount.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="bytes"/> is negative.</exception>
    public static Memory FromBytes(long bytes)
    {
        // Rejecting negatives here keeps every amount built from cluster data at zero or more, so
        // RatioOf yields a fraction such as 33554432 of 67108864 giving 0.5.
        ArgumentOutOfRangeException.ThrowIfNegative(bytes);

        // Equality, ordering and hashing all compare Bytes alone, so two amounts of 67108864 bytes
        // are one value however they were made.
        return new Memory(bytes);
    }

    /// <summary>Adds two amounts — for a reservation summed across the pods on one node.</summary>
    /// <param name="left">One amount.</param>
    /// <param name="right">The other.</param>
    /// <returns>Their sum.</returns>
    public static Memory operator +(Memory left, Memory right) => new(left.Bytes + right.Bytes);

    /// <summary>Whether one amount is smaller than the other.</summary>
    public static bool operator <(Memory left, Memory right) => left.Bytes < right.Bytes;

    /// <summary>Whether one amount is greater than the other.</summary>
    public static bool operator >(Memory left, Memory right) => left.Bytes > right.Bytes;

    /// <summary>Whether one amount is smaller than, or equal to, the other.</summary>
    public static bool operator <=(Memory left, Memory right) => left.Bytes <= right.Bytes;

    /// <summary>Whether one amount is greater than, or equal to, the other.</summary>
    public static bool operator >=(Memory left, Memory right) => left.Bytes >= right.Bytes;

    /// <summary>
    /// How much of <paramref name="whole"/> this is — <c>null</c> when there is no whole,
    /// because a ratio of nothing is not zero, it is unknown.
    /// </summary>
    /// <param name="whole">The denominator of the ratio.</param>
    /// <returns>The fraction, or <c>null</c> when <paramref name="whole"/> is zero.</returns>
    public double? RatioOf(Memory whole) =>
        whole.Bytes is 0 ? null : (double)Bytes / whole.Bytes;

    /// <inheritdoc />
    public int CompareTo(Memory other) => Bytes.CompareTo(other.Bytes);

    /// <inheritdoc />
    public override int GetHashCode() => Bytes.GetHashCode();

    /// <inheritdoc />
    public bool Equals(Memory other) => Bytes == other.Bytes;
}
