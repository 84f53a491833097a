namespace ZenvoMex.Domain.Topology;

/// <summary>A connection between two resources, together with why it exists.</summary>
/// <remarks>
///     The relationship is carried rather than drawn bare: a dashed line that simply ends costs
///     the viewer a far more expensive question about what the line means.
/// </remarks>
public sealed record TopologyEdge
{
    /// <summary>Which side initiates the relationship.</summary>
    public required TopologyResource From { get; init; }

    /// <summary>Which side receives it.</summary>
    public required TopologyResource To { get; init; }

    /// <summary>How the two relate.</summary>
    public required TopologyRelation Relation { get; init; }

    /// <summary>The port or mount the relationship is over, when one was declared.</summary>
    public string? Port { get; init; }

    /// <summary>
    ///     How many of a controller's pods are ready—carried on the edge that reaches them and
    ///     nowhere else.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Readiness collapsed into the node reads like a second answer to "is it healthy": the
    ///         node says warning while nothing on the screen explains why. It belongs on the pod
    ///         relationship, where it sits next to the thing it counts, and because it is carried
    ///         rather than computed against the extension the fake of one fact shown twice in two
    ///         disagreeing places does not appear.
    ///     </para>
    ///     <para>Absent unless every pod it counts came from the same source—never a mixed count.</para>
    /// </remarks>
    public int? Ready { get; init; }

    /// <summary>The size of the population <see cref="Ready" /> was counted out of.</summary>
    public int? Total { get; init; }
}
