using System.Collections.Frozen;
using ZenvoMex.Contracts.Analysis;
using Jalronor.Sdk.Ui.Components.Trees;

namespace ZenvoMex.Ui.Components.Analysis;

/// <summary>
/// How the cluster's findings are drawn, for one analysis, category filter, ignored switch
/// and set of collapsed groups: the rows that are showing, how many findings are shown and
/// how many are ignored, and whether any were found at all.
/// </summary>
public sealed record ClusterFindingsDrawing
{
  public required ClusterAnalysisView Analysis { get; init; }
  public FindingCategory? Category { get; init; }
  public bool ShowIgnored { get; init; }
  public required IReadOnlySet<string> Collapsed { get; init; }
  public required TreeRows Rows { get; init; }
  public int ShownCount { get; init; }
  public int IgnoredCount { get; init; }
  public bool Found { get; init; }

  /// <summary>
  /// Ignored findings count as visible only while they are shown: with 5 shown and 2 ignored, this
  /// is 7 when ShowIgnored is set and 5 otherwise.
  /// </summary>
  public int VisibleCount => ShownCount + (ShowIgnored ? IgnoredCount : 0);

  /// <summary>
  /// The findings under the keys of their leaf rows.
  /// </summary>
  internal FrozenDictionary<string, FindingView> Leaves { get; init; } = FrozenDictionary<string, FindingView>.Empty;

  /// <summary>The keys of every group row in this drawing.</summary>
  internal FrozenSet<string> Groups { get; init; } = FrozenSet<string>.Empty;

  /// <summary>
  /// The collapsed groups once the tree reports which groups are expanded: collapsed keys
  /// that are not groups of this drawing are kept, and each group not expanded is collapsed.
  /// </summary>
  internal IReadOnlySet<string> CollapsedWhen(IReadOnlySet<string> expanded)
  {
    // Keys are compared ordinally, so casing matters.
    var kept = new HashSet<string>(StringComparer.Ordinal);

    // Collapsed keys for groups this drawing lacks are kept, because the tree reports only the
    // groups it drew.
    foreach (var key in Collapsed)
      if (!Groups.Contains(key))
        kept.Add(key);

    // Each group of this drawing that the tree does not report as expanded becomes collapsed, so
    // an empty set collapses them all.
    foreach (var key in Groups)
      if (!expanded.Contains(key))
        kept.Add(key);

    return kept;
  }

  /// <summary>The rows the tree shows, as its own items.</summary>
  internal IReadOnlyList<TreeItem> Items { get; init; } = [];

  /// <summary>Which finding a leaf is, for navigating to it and showing it.</summary>
  public FindingView? FindingOf(string? key) =>
    key is not null && Leaves.TryGetValue(key, out var finding) ? finding : null;
}
