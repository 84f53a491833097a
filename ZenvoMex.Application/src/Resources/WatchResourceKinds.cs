using System.Collections.Immutable;
using System.Text.Json;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Streams the resource kinds a cluster offers, as a live, discovered catalog.
/// </summary>
/// <remarks>
/// <para>
/// This exists so that the desktop's list of resources is the cluster's, not the
/// application's. The kinds come from <see cref="ClusterKinds" />, which the rest of
/// the application is built on as well.
/// </para>
/// <para>
/// The event is the whole catalog each time, not a delta: the catalog is small and
/// per cluster.
/// </para>
/// </remarks>
public sealed record WatchResourceKinds : IStreamQuery<IReadOnlyList<ResourceKindView>>
{
    /// <summary>
    /// Gets the kubeconfig context name.
    /// </summary>
    public required string Context { get; init; }
}
