using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ResourceKindModel = ZenvoMex.Domain.Resources.ResourceKind;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// A starter YAML for creating a brand-new object of a known kind —
/// the path a search that finds nothing falls back to. A kind the base
/// discovery did not serve has no template, so the answer can be empty.
/// </summary>
public sealed record GetResourceTemplate : IQuery<ManifestTemplate>
{
    /// <summary>Absent in the workspace's general mode.</summary>
    public string? Context { get; init; }

    public required string Kind { get; init; }

    public string? Namespace { get; init; }
}

internal sealed class GetResourceTemplateHandler
    : IQueryHandler<GetResourceTemplate, ManifestTemplate>
{
    private ClusterKinds kinds;

    public GetResourceTemplateHandler(
        ClusterKinds kinds)
    {
        this.kinds = kinds;
    }

    public Task<ManifestTemplate> HandleAsync(
        GetResourceTemplate query,
        CancellationToken cancellationToken = default)
    {
        // A null query throws before any kind lookup.
        ArgumentNullException.ThrowIfNull(query);

        // The name match is ordinal and case-sensitive, so "pod" does not find "Pod". If names
        // repeat, the first kind in the context's list wins.
        ResourceKindModel? kind = this.kinds
            .Of(query.Context)
            .FirstOrDefault(kind => string.Equals(kind.Name, query.Kind, System.StringComparison.Ordinal));

        if (kind is null)
        {
            // An unknown kind returns null rather than throwing, so callers must handle a null
            // template.
            return Task.FromResult<ManifestTemplate>(null);
        }

        // NameStart and NameLength are copied unchanged from the template, so they must stay
        // consistent with its Yaml.
        var template = ResourceTemplates.For(kind, query.Namespace);

        return Task.FromResult(new ManifestTemplate
        {
            Yaml = template.Yaml,
            NameStart = template.NameStart,
            NameLength = template.NameLength,
        });
    }
}
