using System.Text.Json;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Clusters;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>A watch, per resource and per representation: how it is read and what it selects.</summary>
internal sealed record LeanWatch
{
    /// <summary>The representation the cluster serves.</summary>
    public required string Accepted { get; init; }

    /// <summary>The API version of the watched resource.</summary>
    public required string Version { get; init; }

    /// <summary>The stream of events, raw, for the watch that carries the data.</summary>
    public required LeanEventReader Read { get; init; }

    /// <summary>
    /// The field selector of the watch. The resources watch is scoped to the opened manifest, one
    /// metadata.name server-side.
    /// </summary>
    public string? Fields { get; init; }

    /// <summary>The label selector of the watch.</summary>
    public string? Labels { get; init; }
}
