namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// Groups every suppression written in one manifest so a finding can ask whether any one
/// of them covers it.
/// </summary>
public sealed class AnalysisSuppressions
{
    private AnalysisSuppressions(IReadOnlyList<FindingSuppression> all)
    {
        All = all;
    }

    public IReadOnlyList<FindingSuppression> All { get; }

    public static AnalysisSuppressions Empty { get; } =
        new AnalysisSuppressions(Array.Empty<FindingSuppression>());

    /// <summary>
    /// Builds the set by folding each entry in with <see cref="With"/>, so duplicates within
    /// the manifest collapse the same way acknowledging one twice does — neither can mask the
    /// other.
    /// </summary>
    public static AnalysisSuppressions Of(IEnumerable<FindingSuppression> all)
    {
        ArgumentNullException.ThrowIfNull(all);
        // Folding from Empty means a null entry throws from With, and an empty sequence gives
        // Empty.
        return all.Aggregate(Empty, (suppressions, suppression) => suppressions.With(suppression));
    }

    /// <summary>Null when no suppression covers the finding and it is still reported.</summary>
    public FindingSuppression? CoveringOf(Finding finding)
    {
        ArgumentNullException.ThrowIfNull(finding);
        return All.FirstOrDefault(suppression => suppression.Covers(finding));
    }

    /// <summary>
    /// The set with one more entry, or itself when that entry changes nothing.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A blanket write replaces every entry for the same rule, since it covers each
    /// resource-scoped one on its own.
    /// </para>
    /// <para>
    /// Anything the set <em>already</em> covers is not written at all: acknowledging the same
    /// finding twice leaves the manifest byte-for-byte what it was, so the second click
    /// produces no diff to commit rather than a duplicate.
    /// </para>
    /// <para>
    /// A suppression for a failed analysis is never written, so this returns the set unchanged
    /// for one.
    /// </para>
    /// </remarks>
    public AnalysisSuppressions With(FindingSuppression suppression)
    {
        ArgumentNullException.ThrowIfNull(suppression);
        // The failed-analysis check comes first, so such a suppression is never stored even into
        // an empty set; the Any test skips entries already covered by a blanket or an identical
        // scoped one.
        if (string.Equals(suppression.Rule, FindingRules.AnalysisRuleFailed.Id, StringComparison.Ordinal) ||
            All.Any(each => each.Ignores(suppression.Rule, null) || each.Ignores(suppression.Rule, suppression.Resource)))
        {
            return this;
        }

        // A scoped entry keeps everything; a blanket one drops all entries for its rule, so a rule
        // with two scoped entries becomes one blanket entry.
        var kept = suppression.Resource is not null
            ? All
            : All.Where(each => !string.Equals(each.Rule, suppression.Rule, StringComparison.Ordinal));
        // The new entry goes last, so CoveringOf finds older entries before it.
        var entries = new List<FindingSuppression>(kept) { suppression };
        return new AnalysisSuppressions(entries);
    }

    /// <summary>
    /// The set with a matching suppression removed, or itself when nothing matches.
    /// </summary>
    public AnalysisSuppressions Without(string rule, SuppressedResource? resource)
    {
        // Returning this when nothing matches lets callers compare by reference to tell whether
        // anything changed.
        if (!All.Any(each => each.Ignores(rule, resource)))
        {
            return this;
        }

        // Ignores decides what matches, so one call can remove more than one entry.
        var remaining = All.Where(each => !each.Ignores(rule, resource));
        return new AnalysisSuppressions(remaining.ToList());
    }
}
