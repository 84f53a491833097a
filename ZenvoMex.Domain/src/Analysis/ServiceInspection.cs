using System;
using System.Collections.Generic;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One Service's routing state — the selector that picks its replica
/// team, the ready backends right now, and where those backends run.
/// The cross-resource graph turns it into edges and findings.
/// </summary>
public sealed record ServiceInspection
{
    public const string ExternalName = "ExternalName";

    public required string Namespace { get; init; }
    public required string Name      { get; init; }

    /// <summary>spec.type, verbatim (ClusterIP|NodePort|LoadBalancer|
    /// ExternalName).
    /// </summary>
    public required string Type      { get; init; }

    /// <summary>spec.selector — the labels a Pod must carry to be one
    /// of this Service's replicas (empty also marks an ExternalName
    /// Service and the selector-less shape a hand-built one may use).
    /// </summary>
    public IReadOnlyDictionary<string, string> Selector { get; init; }
        = new Dictionary<string, string>();

    /// <summary>spec.ports — what the findings render and the edges
    /// match endpoint addresses against.
    /// </summary>
    public IReadOnlyList<ServicePortInspection> Ports { get; init; }
        = Array.Empty<ServicePortInspection>();

    /// <summary>How many ready endpoint addresses the Service's
    /// EndpointSlices list right now — the headline "is anything
    /// serving" number.
    /// </summary>
    public int ReadyEndpoints { get; init; }

    /// <summary>The Service's endpoints as their watched
    /// EndpointSlices settled them. Empty for a hand-built
    /// inspection that carries the count alone.
    /// </summary>
    public IReadOnlyList<EndpointInspection> Endpoints { get; init; }
        = Array.Empty<EndpointInspection>();
}
