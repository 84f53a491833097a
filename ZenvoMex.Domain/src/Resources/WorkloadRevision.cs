namespace ZenvoMex.Domain.Resources;

/// <summary>One recorded revision of a workload, identified by the pod template hash its replica sets carry.</summary>
/// <param name="Number">The revision number — the <c>deployment.kubernetes.io/revision</c> annotation, which grows with each rollout.</param>
/// <param name="CreatedAt">When the replica set was recorded, and so when the workload last rolled.</param>
/// <param name="Images">The images its pod template referenced, one per container.</param>
/// <param name="Cause">The <c>kubectl.kubernetes.io/change-cause</c> annotation, when the history says why it changed.</param>
/// <param name="Current">Whether its pods are the ones running — the revision a pause would hold back from.</param>
public sealed record WorkloadRevision
{
    public required long Number { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required IReadOnlyList<string> Images { get; init; }
    public string? Cause { get; init; }
    public bool Current { get; init; }

    /// <summary>
    /// Oldest revision first, with <see cref="Current"/> marking the one running now — the section's display shape.
    /// </summary>
    /// <remarks>
    /// The current one is the highest-numbered revision the history holds, and presenting it is ordering, so it
    /// lives here rather than in the reader.
    /// </remarks>
    public static IReadOnlyList<WorkloadRevision> History(IEnumerable<WorkloadRevision> revisions)
    {
        // An empty sequence is allowed and gives an empty history with no revision marked current.
        ArgumentNullException.ThrowIfNull(revisions);

        // Materialised once so the count stays fixed; the stable sort keeps equal numbers in input
        // order, and only the last of them becomes current.
        var ordered = revisions.OrderBy(static revision => revision.Number).ToList();

        // Incoming Current flags are replaced on copies: numbers 3, 1, 2 become 1, 2, 3 with only
        // 3 current.
        return new FrozenSequence<WorkloadRevision>(
            ordered.Select((revision, at) => revision with { Current = at == ordered.Count - 1 }).ToList());
    }
}
