using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceKindModel = ZenvoMex.Domain.Resources.ResourceKind;
using ResourceManifest = ZenvoMex.Contracts.Resources.ResourceManifest;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Reads the current manifest of one resource, the editor's text.
/// With a group version the read speaks that exact coordinate —
/// a resource-search row names its own; without one the
/// product reads the kind's built-in coordinate.
/// </summary>
public sealed record GetResourceManifest : IQuery<ResourceManifest>
{
    public required string Context { get; init; }

    public required string Kind { get; init; }

    /// <summary>
    /// The writer-supplied group version, when the read is for a
    /// served coordinate — custom-resource mode.
    /// </summary>
    public string? ApiVersion { get; init; }

    public string? Namespace { get; init; }

    public required string Name { get; init; }
}

internal sealed class GetResourceManifestHandler
    : IQueryHandler<GetResourceManifest, ResourceManifest>
{
    private IClusterGateway gateway;

    private ClusterKinds kinds;

    public GetResourceManifestHandler(
        IClusterGateway gateway,
        ClusterKinds kinds)
    {
        this.gateway = gateway;
        this.kinds = kinds;
    }

    public async Task<ResourceManifest> HandleAsync(
        GetResourceManifest query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        ResourceReading reading;

        // A group version makes the read explicit — the gateway asks
        // the cluster which resource serves that exact (apiGroup,
        // plural) pair, so a duplicate plural across groups, or a kind
        // no longer in the base vocabulary such as Argo CD's
        // Application, reads its own objects.
        if (query.ApiVersion is { } version)
        {
            var typed = await this.gateway.DiscoverAsync(
                query.Context,
                version,
                query.Kind,
                cancellationToken);

            // When discovery finds no serving type, the query is refused as Unavailable with
            // discovery's own message, and no read is attempted.
            if (typed.Type is not { } type)
            {
                return Refused(
                    ResourceManifestRefusalKind.Unavailable,
                    typed.Outcome.Error.Message);
            }

            // A cluster-scoped type reads with a null namespace, so any Namespace the caller
            // supplied is ignored for it.
            reading = await this.gateway.ReadAsync(
                query.Context,
                type,
                type.IsNamespaced ? query.Namespace : null,
                query.Name,
                cancellationToken);
        }
        else if (await this.kinds.FindAsync(query.Context, query.Kind, cancellationToken) is { } kind)
        {
            // This path is taken only when ApiVersion is null. The kind is looked up by name
            // within the context's known kinds.
            reading = await this.gateway.ReadAsync(
                query.Context,
                kind,
                kind.IsNamespaced ? query.Namespace : null,
                query.Name,
                cancellationToken);
        }
        else
        {
            // An unknown kind with no group version is refused without any cluster call.
            return Refused(
                ResourceManifestRefusalKind.Unavailable,
                "Telnerix reads no kind named '" + query.Kind + "'.");
        }

        if (reading.Outcome.Error is { } refusal)
        {
            // Only these two codes get specific refusals. Every other code, including unrecognised
            // ones, is reported as Unavailable.
            var refusalKind = refusal.Code switch
            {
                "resource.not-found" => ResourceManifestRefusalKind.NotFound,
                "resource.forbidden" => ResourceManifestRefusalKind.Forbidden,
                _ => ResourceManifestRefusalKind.Unavailable,
            };

            return Refused(refusalKind, refusal.Message);
        }

        // The version travels with the text so that a later apply can name the version the edit
        // was made against.
        return new ResourceManifest { Yaml = reading.Yaml, Version = reading.Version };
    }

    /// <summary>
    /// A refused manifest carries only the refusal, with no Yaml or Version.
    /// </summary>
    private static ResourceManifest Refused(ResourceManifestRefusalKind kind, string message)
    {
        return new ResourceManifest
        {
            Refusal = new ResourceManifestRefusal { Kind = kind, Message = message },
        };
    }
}
