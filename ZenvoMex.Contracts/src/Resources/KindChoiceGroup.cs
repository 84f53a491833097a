namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The kinds one fuzzy order places in one category.  A group that kept only the count would
/// let a dashboard describe its members but never enter one; the membership is what makes a
/// category's kinds actually selectable — most importantly Custom Resources and CRD, which
/// have no other way onto the node.
/// </summary>
public sealed record KindChoiceGroup
{
    /// <summary>
    /// Record equality compares Kinds by list reference, not contents, so equal groups need the
    /// same list instance.
    /// </summary>
    public required ResourceCategory Category { get; init; }

    /// <summary>Alphabetical within the category, with no preferred kind brought forward.</summary>
    public required IReadOnlyList<ResourceKindView> Kinds { get; init; }
}
