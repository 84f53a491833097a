using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Answers the hover tooltip: where in the manifest the cursor rests, and what
/// belongs there. An unknown type, a missing schema or an unknown field all
/// give the same answer, none.
/// </summary>
internal sealed class DescribeManifestFieldHandler(ClusterSchemas schemas, ManifestTexts texts)
    : IQueryHandler<DescribeManifestField, ManifestFieldDocumentation>
{
    public async Task<ManifestFieldDocumentation?> HandleAsync(
        DescribeManifestField query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The text is outlined afresh on every hover, so edits show up at once.
        var outline = texts.OutlineOf(query.Yaml);

        // The owning type is worked out from the text at the line, and its
        // schema is read from the cluster.
        if (outline.TypeAt(query.Line) is { } owner
            && await schemas.ReadAsync(query.Context, owner, cancellationToken) is { } schema
            && outline.Describe(new ManifestPosition { Line = query.Line, Column = query.Column }, schema)
                is { } field)
        {
            return new ManifestFieldDocumentation
            {
                Path = field.Path,
                Type = field.Type is { } type
                    ? ManifestValueTypes.Of(type)
                    : null,
                Required = field.Required,
                Description = field.Description,
            };
        }

        return null;
    }
}
