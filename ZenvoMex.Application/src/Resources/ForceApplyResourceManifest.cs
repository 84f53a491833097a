using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ResourceKindModel = ZenvoMex.Domain.Resources.ResourceKind;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Applies accepting ownership — Kubernetes' own force-apply
/// — which only follows an in-product decision to take the field over.
/// The merged shape it writes is still whatever Kubernetes merges.
/// </summary>
public sealed record ForceApplyResourceManifest : ICommand<ResourceApplication>
{
    public required string Context { get; init; }

    public required ResourceIdentity Resource { get; init; }

    public required string Yaml { get; init; }

    /// <summary>
    /// The observed manifest version the force is applied against.
    /// </summary>
    public string? Version { get; init; }
}

internal sealed class ForceApplyResourceManifestHandler
    : ICommandHandler<ForceApplyResourceManifest, ResourceApplication>
{
    private ManifestTexts texts;

    private IClusterGateway gateway;

    public ForceApplyResourceManifestHandler(
        ManifestTexts texts,
        IClusterGateway gateway)
    {
        this.texts = texts;
        this.gateway = gateway;
    }

    public Task<ResourceApplication> HandleAsync(
        ForceApplyResourceManifest command,
        CancellationToken cancellationToken = default)
    {
        // A null command throws here, before any cluster call is made.
        ArgumentNullException.ThrowIfNull(command);

        // Uses the shared ManifestApplications path with force set to true. This command is the
        // only caller shown that forces, so field takeover happens only through it. Version is
        // passed through unchanged and may be null.
        return ManifestApplications.ApplyAsync(
            this.texts,
            this.gateway,
            command.Context,
            command.Resource,
            command.Yaml,
            command.Version,
            force: true,
            cancellationToken);
    }
}
