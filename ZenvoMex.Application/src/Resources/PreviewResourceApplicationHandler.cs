/*
 * Previews what applying a YAML manifest would produce, as current and resulting YAML side by
 * side, without returning errors as exceptions. The manifest is parsed, checked against the
 * optional target resource and resolved to a type. With no target the handler previews a creation,
 * so Current is empty. With a target it reads the live object, pins the manifest to its version
 * and applies it, re-applying with force when fields conflict. Both sides pass through Normalized
 * so that they compare evenly.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

internal sealed class PreviewResourceApplicationHandler : IQueryHandler<PreviewResourceApplication, ResourceApplicationPreview>
{
    /// <summary>
    /// Used only when creating a namespaced resource and the query gives no namespace.
    /// </summary>
    private const string TheDefaultNamespace = "default";

    private IManifestReader _reader;
    private IManifestWriter _writer;
    private IClusterGateway _gateway;

    public PreviewResourceApplicationHandler(IManifestReader reader, IManifestWriter writer, IClusterGateway gateway)
    {
        _reader = reader;
        _writer = writer;
        _gateway = gateway;
    }

    public async Task<ResourceApplicationPreview> HandleAsync(PreviewResourceApplication query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var reading = _reader.Read(query.Yaml);
        var manifest = reading.Manifest;

        if (manifest is null)
        {
            return Refused(ManifestApplications.Refused(reading));
        }

        var address = query.Resource;
        if (address is not null)
        {
            var otherThan = ManifestApplications.OtherThan(manifest, address);
            if (otherThan is not null)
            {
                return Refused(ManifestApplications.Refused(otherThan));
            }

            if (manifest.Namespace is null && address.Namespace is { } from)
            {
                manifest = manifest.InNamespace(from);
            }
        }

        var discovery = await _gateway.DiscoverAsync(query.Context, manifest.ApiVersion, manifest.Kind, cancellationToken);

        if (discovery.Type is not { } type)
        {
            return Refused(ManifestApplications.Refused(discovery.Outcome.Error!));
        }

        // The version is cleared for both paths; the update path later sets it from the live
        // object.
        manifest = manifest.AtVersion(null);

        if (address is null)
        {
            if (type.IsNamespaced && manifest.Namespace is null)
            {
                // Example: a namespaced Deployment with no namespace in the YAML and a null query
                // Namespace is created in "default".
                manifest = manifest.InNamespace(query.Namespace ?? TheDefaultNamespace);
            }

            var created = await _gateway.CreateAsync(query.Context, type, manifest, true, cancellationToken);

            // Nothing exists yet, so Current is empty and Version is null.
            return Compared(string.Empty, null, type, created);
        }

        var existing = await _gateway.ReadAsync(query.Context, type, type.IsNamespaced ? manifest.Namespace : null, manifest.Name, cancellationToken);

        if (existing.Outcome.Error is { } readRefused)
        {
            return Refused(ManifestApplications.Refused(readRefused));
        }

        // The apply is pinned to the version just read, and the preview reports that same version.
        manifest = manifest.AtVersion(existing.Version);

        var apply = await _gateway.ApplyAsync(query.Context, type, manifest, false, true, cancellationToken);

        // Without conflicts, the unforced apply is already the preview.
        if (apply.Conflicts.Count is 0)
        {
            return Compared(Normalized(existing.Yaml), existing.Version, type, apply);
        }

        // When conflicts exist, a forced apply produces the result, and the conflicts from the
        // first attempt are reported as Taken.
        var applied = await _gateway.ApplyAsync(query.Context, type, manifest, true, true, cancellationToken);

        var preview = Compared(Normalized(existing.Yaml), existing.Version, type, applied);

        // Taken is attached only if the forced apply succeeded; a refusal is returned as is.
        return preview.Refusal is null
            ? preview with
            {
                Taken = [.. apply.Conflicts.Select(conflict => new ResourceFieldConflict { Field = conflict.Field, Manager = conflict.Manager })]
            }
            : preview;
    }

    private ResourceApplicationPreview Compared(string current, string? version, ResourceType type, ResourceWriting writing)
    {
        var application = ManifestApplications.Of(type, writing);

        if (application.Refusal is not null)
        {
            return Refused(application);
        }

        return new ResourceApplicationPreview
        {
            Identity = application.Identity,
            Current = current,
            Result = Normalized(writing.Yaml),
            Version = version
        };
    }

    /// <summary>
    /// The YAML is re-parsed and rewritten without a version so both sides serialize alike. Text
    /// that does not parse is returned unchanged.
    /// </summary>
    private string Normalized(string yaml)
    {
        var manifest = _reader.Read(yaml).Manifest;
        return manifest is null ? yaml : _writer.Write(manifest.AtVersion(null).Body);
    }

    private static ResourceApplicationPreview Refused(ResourceApplication refused)
    {
        return new ResourceApplicationPreview { Refusal = refused.Refusal };
    }
}
