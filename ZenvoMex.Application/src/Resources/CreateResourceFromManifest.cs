using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Resources;

/* ---- Creating a resource from its manifest ---- */

/// <summary>Creates the resource a manifest – a YAML document, as the API server takes it –
/// describes; the answer carries the same outcomes a request's reply does, tailored:
/// Kubernetes refusing the object names which manifest field broke which rule.</summary>
public sealed record CreateResourceFromManifest : ICommand<ResourceApplication>
{
    public required string Context { get; init; }

    /// <summary>The namespace a manifest for a namespaced kind leaves unstated —
    /// the editor's own selection; an explicit namespace in the manifest wins.</summary>
    public string? Namespace { get; init; }

    public required string Yaml { get; init; }
}

/// <summary>Decodes the manifest into its path and body — or says why they don't make
/// one — asks the cluster which resource they describe, and creates it.</summary>
internal sealed class CreateResourceFromManifestHandler(IManifestReader reader, IClusterGateway gateway)
    : ICommandHandler<CreateResourceFromManifest, ResourceApplication>
{
    private const string TheDefaultNamespace = "default";

    public async Task<ResourceApplication> HandleAsync(
        CreateResourceFromManifest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var reading = reader.Read(command.Yaml);
        // A manifest that doesn't read is refused with the reader's reasons, before the cluster is
        // contacted.
        if (reading.Manifest is not { } manifest)
            return ManifestApplications.Refused(reading);
        var described = await gateway.DiscoverAsync(
            command.Context, manifest.ApiVersion, manifest.Kind, cancellationToken);
        // If discovery can't resolve the apiVersion and kind, the refusal carries discovery's own
        // error and nothing is written.
        if (described.Type is not { } type)
            return ManifestApplications.Refused(described.Outcome.Error);
        // Only namespaced kinds that state no namespace get one: the command's, else "default". A
        // namespace in the manifest, or a cluster-scoped kind, leaves the manifest untouched.
        if (type.IsNamespaced && manifest.Namespace is null)
            manifest = manifest.InNamespace(command.Namespace ?? TheDefaultNamespace);
        // The create is no dry run.
        var writing = await gateway.CreateAsync(
            command.Context, type, manifest.AtVersion(null), dryRun: false, cancellationToken);
        return ManifestApplications.Of(type, writing);
    }
}
