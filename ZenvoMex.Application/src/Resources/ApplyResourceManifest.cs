using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

// What a command carries
//
//     the context, the resource the command arrived with, the yaml to apply, and the version the
//     tab was compared against
//
// The conflict test is the same one a typed form makes. A manifest carries a resourceVersion of the
// version it was fetched at, the edit builder keeps that version on the object it sends, and the
// cluster refuses a write whose version does not match. So whatever has been saved since is
// answered rather than overwritten, and what comes back names the fields that moved.
//
// The resource names the tab this was applied from, the same way the other commands carry one — a
// reported result belongs to what was asked about, so a result arriving late still settles the tab
// it came from.
public sealed record ApplyResourceManifest : ICommand<ResourceApplication>
{
    public required string Context { get; init; }

    public required ResourceIdentity Resource { get; init; }

    public required string Yaml { get; init; }

    public string? Version { get; init; }
};

internal sealed class ApplyResourceManifestHandler
    (ManifestTexts texts, IClusterGateway gateway)
    : ICommandHandler<ApplyResourceManifest, ResourceApplication>
{
    /// <summary>
    /// Not async: the shared apply's task is handed back as it is, so whatever it throws reaches
    /// the caller unchanged.
    /// </summary>
    public Task<ResourceApplication> HandleAsync
        (ApplyResourceManifest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The same apply path other single-resource commands take. The version the tab compared
        // against goes in with the yaml, so the cluster can refuse a write if the resource was
        // saved since.
        return ManifestApplications.ApplyAsync
            (texts, gateway, command.Context, command.Resource, command.Yaml, command.Version, false,
                cancellationToken);
    }
}
