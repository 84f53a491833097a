namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A node as <see cref="FindingRule.NodeNotReady"/> and <see cref="FindingRule.NodePressure"/>
/// read it.
/// </summary>
public sealed record NodeInspection
{
    /// <summary>
    /// Names the node in the findings built from this record.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The node's conditions, in the order the snapshot reported them.
    /// </summary>
    public IReadOnlyList<InspectedCondition> Conditions { get; init; } =
        Array.Empty<InspectedCondition>();

    /// <summary>True on a cordoned node, which the scheduler will not schedule onto.</summary>
    public bool Unschedulable { get; init; }

    /// <summary>The node's condition of this type, or null when it does not report one.</summary>
    public InspectedCondition? ConditionOf(string type) =>
        Conditions.FirstOrDefault(condition => condition.Type == type);

    /// <summary>The <c>type</c> of every pressure condition this port reads.</summary>
    public static IReadOnlyList<string> Pressures { get; } =
        ["MemoryPressure", "DiskPressure", "PIDPressure"];

    /// <summary>
    /// The condition type that ConditionOf looks up for the not-ready check.
    /// </summary>
    public const string Ready = "Ready";
}
