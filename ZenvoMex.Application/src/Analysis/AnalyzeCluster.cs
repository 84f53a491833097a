using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>Analyzes one cluster: connects to it, pulls what is in it, and runs
/// the checks — and, when a metrics source is recorded for it, the usage
/// findings that read it.
///
/// A cluster answers once, and opening the window is what asks.
///
/// <see cref="Again"/> is what talks a second time: another read, then the
/// checks and the findings again. It is what the window offers once the
/// cluster has answered, because an answer taken while a pod was being
/// rescheduled says so and cannot be told from one about a cluster on fire.</summary>
public sealed record AnalyzeCluster : IQuery<ClusterAnalysisView>
{
    /// <summary>The name as the tables and graphs show it.</summary>
    public required string Context { get; init; }

    /// <summary>Unset for the whole cluster, one namespace's name for just that
    /// one — which is what reading inside a namespace should check, not the
    /// entire cluster.</summary>
    public string? Namespace { get; init; }

    /// <summary>True for a fresh read.</summary>
    public bool Again { get; init; }
}
