using System;
using System.Collections.Generic;

namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// A PodTemplateSpec's workload-relevant state — the pod's labels,
/// its containers, and its placement safety. The cross-resource graph
/// turns it into the owner's edges and placement findings.
/// </summary>
public sealed record PodTemplateInspection
{
    /// <summary>The empty template a decode or a test fake carries —
    /// no labels, no containers, no placement findings.
    /// </summary>
    public static PodTemplateInspection Empty { get; } = new();

    /// <summary>The pod template's labels — what the controller's
    /// selector matches on, so the selector contract is checkable
    /// without reparsing a matchLabels string. Empty for a decoded or
    /// older cache that carries none.
    /// </summary>
    public IReadOnlyDictionary<string, string> Labels { get; init; }
        = new Dictionary<string, string>();
    public IReadOnlyList<TemplateContainerInspection> Containers { get; init; }
        = Array.Empty<TemplateContainerInspection>();

    /// <summary>A required podAntiAffinity rule — a replicated
    /// controller's replicas keep off each other's worker. Drives the
    /// placement-finding rules.
    /// </summary>
    public bool AntiAffinity { get; init; }

    /// <summary>How many pod-spread constraints (topologySpreadConstraints)
    /// the pod template declares — either spelling of spreading
    /// satisfies the keep-apart finding.
    /// </summary>
    public int SpreadConstraints { get; init; }

    /// <summary>Whether this pod spreads its replicas at all (a
    /// required anti-affinity rule OR topology spread constraints) —
    /// the keep-apart finding's condition.
    /// </summary>
    public bool Spreads => AntiAffinity || SpreadConstraints > 0;
}
