/*
 * Immutable detail record for one topology map node, combining its view, text fields and target
 * resource with titled findings and optional usage figures.
 */
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Topology;

namespace ZenvoMex.Ui.Components.Topology;

/// <summary>
/// Detalle de un nodo del mapa de topología.
/// </summary>
public sealed record TopologyNodeDetail
{
    public required TopologyNodeView Node           { get; init; }
    public required string           Id             { get; init; }
    public required string           Label          { get; init; }
    public required string           Caption        { get; init; }
    public required TopologyResourceView Target     { get; init; }
    /// <summary>
    /// Defaults to an empty array, so readers can enumerate findings without a null check.
    /// </summary>
    public IReadOnlyList<(FindingView Finding, string Title)> Findings { get; init; }
        = Array.Empty<(FindingView, string)>();

    /// <summary>Resumen de uso ya formateado.</summary>
    public string? Usage           { get; init; }
    /// <summary>
    /// Both stay null unless set, which keeps a missing measurement distinct from zero.
    /// </summary>
    public long?   CpuMillicores   { get; init; }
    public long?   MemoryBytes     { get; init; }
}
