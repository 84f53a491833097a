using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Analysis;

namespace ZenvoMex.Ui.Components.Analysis;

/// <summary>
/// Lays out the cluster sheet's findings for one analysis, category filter, ignored switch
/// and set of collapsed groups. <see cref="Previous"/> is the drawing laid out before this one.
/// </summary>
internal sealed record LayClusterFindings : IQuery<ClusterFindingsDrawing>
{
  public required ClusterAnalysisView Analysis { get; init; }
  public FindingCategory? Category { get; init; }
  public bool ShowIgnored { get; init; }
  /// <summary>
  /// This may hold keys for groups that this analysis or filter does not draw.
  /// </summary>
  public required IReadOnlySet<string> Collapsed { get; init; }

  /// <summary>
  /// With no default and no required marker, this is null unless it is set.
  /// </summary>
  public ClusterFindingsDrawing Previous { get; init; }
}
