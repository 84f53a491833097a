namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The runtime's answer to which kinds may be displayed and in what order, computed from an
/// unstructured fuzzy filter the caller supplied.  The dashboard project only draws this: it
/// supplies the filter and may present the first entry per category, but the category
/// assignment and the tracked/discovered interleaving come only from the runtime.
/// </summary>
public sealed record KindChoices
{
    /// <summary>
    /// The single best match — the kind a display should show and a watch should follow.
    /// Absent only when nothing is known to display: an empty catalogue, or a filter that a
    /// filtered cluster's watch-holding identity cannot pass to the API server.
    /// </summary>
    public ResourceKindView? First { get; init; }

    /// <summary>One entry per category, in the order the runtime presents them.</summary>
    public required IReadOnlyList<KindChoiceGroup> Groups { get; init; }
}
