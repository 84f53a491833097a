/*
 * Overwrites a cluster resource with a YAML manifest and reports the outcome as a
 * ResourceApplication; failures come back as refusals rather than exceptions. The manifest is
 * parsed and then checked against the resource the command names, and only then sent to the
 * cluster. If it has no namespace, it inherits the command resource's namespace. The gateway then
 * discovers its type and reads the current object, and any failure stops the flow. Finally the
 * manifest is applied with its version cleared.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

internal sealed class OverwriteResourceManifestHandler : ICommandHandler<OverwriteResourceManifest, ResourceApplication>
{
    private IManifestReader _reader;
    private IClusterGateway _gateway;

    public OverwriteResourceManifestHandler(IManifestReader reader, IClusterGateway gateway)
    {
        _reader = reader;
        _gateway = gateway;
    }

    public async Task<ResourceApplication> HandleAsync(OverwriteResourceManifest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var reading = _reader.Read(command.Yaml);
        var manifest = reading.Manifest;

        if (manifest is null)
        {
            return ManifestApplications.Refused(reading);
        }

        var otherThan = ManifestApplications.OtherThan(manifest, command.Resource);
        if (otherThan is not null)
        {
            return ManifestApplications.Refused(otherThan);
        }

        // The manifest's own namespace wins; the command's namespace only fills a gap.
        if (manifest.Namespace is null && command.Resource.Namespace is { } ns)
        {
            manifest = manifest.InNamespace(ns);
        }

        var discovery = await _gateway.DiscoverAsync(command.Context, manifest.ApiVersion, manifest.Kind, cancellationToken);
        var type = discovery.Type;
        if (type is null)
        {
            return ManifestApplications.Refused(discovery.Outcome.Error!);
        }

        // Cluster-scoped types are read with a null namespace. Only the read's error is used, so a
        // failed read refuses the overwrite before anything is written.
        var existing = await _gateway.ReadAsync(command.Context, type,
            type.IsNamespaced ? manifest.Namespace : null, manifest.Name, cancellationToken);

        var refused = existing.Outcome.Error;
        if (refused is not null)
        {
            return ManifestApplications.Refused(refused);
        }

        // Clearing the version means the apply is not pinned to a stored version. The last flag is
        // false here, where the preview handler passes true.
        var overwritten = await _gateway.ApplyAsync(command.Context, type, manifest.AtVersion(null), command.Force, false, cancellationToken);

        return ManifestApplications.Of(type, overwritten);
    }
}
