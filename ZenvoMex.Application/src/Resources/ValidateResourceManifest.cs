using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using ManifestProblem = ZenvoMex.Contracts.Resources.ManifestProblem;

namespace ZenvoMex.Application.Resources;

/// <summary>Checks a manifest's text against its kind's shape on the cluster it names, the problems shown under the
/// editor before anyone saves — empty when the manifest fits, and none at all when there is no kind to check it
/// against.</summary>
public sealed record ValidateResourceManifest : IQuery<IReadOnlyList<ManifestProblem>>
{
    /// <summary>The context of the manifest's cluster.</summary>
    public required string Context { get; init; }

    /// <summary>The manifest's text.</summary>
    public required string Yaml { get; init; }
}

/// <summary>Validates by reading the kind's declaration and walking the whole text against it.</summary>
internal sealed class ValidateResourceManifestHandler : IQueryHandler<ValidateResourceManifest, IReadOnlyList<ManifestProblem>>
{
    private readonly ManifestTexts texts;
    private readonly IClusterGateway gateway;
    private readonly ClusterSchemas schemas;

    /// <summary>Carries the query through the manifest reading, the cluster gateway and the schema reading.</summary>
    public ValidateResourceManifestHandler(ManifestTexts texts, IClusterGateway gateway, ClusterSchemas schemas)
    {
        this.texts = texts;
        this.gateway = gateway;
        this.schemas = schemas;
    }

    /// <summary>Reads what <paramref name="query"/>'s manifests name from its cluster and checks them by each.</summary>
    public async Task<IReadOnlyList<ManifestProblem>?> HandleAsync(ValidateResourceManifest query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var documents = texts.DocumentsOf(query.Yaml);
        // A syntax problem is the only problem returned, and no document is checked against a
        // schema.
        if (documents.Syntax is { } problem)
        {
            return [ManifestProblems.Of(problem)];
        }

        var problems = new List<ManifestProblem>();
        // This records whether any document reached a schema. It separates "fits" (an empty list)
        // from "nothing to check against" (null).
        var anyChecked = false;
        foreach (var document in documents.Documents.OfType<ManifestMapping>())
        {
            // Documents lacking a non-empty apiVersion or kind are skipped without a problem.
            if (TextOf(document["apiVersion"]) is not { } apiVersion
                || TextOf(document["kind"]) is not { } kindName)
            {
                continue;
            }

            // Kinds the cluster does not discover, or has no schema for, are skipped silently
            // rather than reported.
            if (await gateway.DiscoverAsync(query.Context, apiVersion, kindName, cancellationToken) is not { Type: { } type }
                || await schemas.ReadAsync(query.Context, type, cancellationToken) is not { } schema)
            {
                continue;
            }

            anyChecked = true;
            foreach (var each in ManifestValidation.Of(document, schema))
            {
                problems.Add(ManifestProblems.Of(each));
            }
        }

        // Null is returned only when no document could be checked at all.
        return anyChecked ? problems : null;
    }

    /// <summary>The scalar's text when there is one to give.</summary>
    private static string? TextOf(ManifestNode? value) => value is ManifestScalar { IsNull: false } scalar and { Text.Length: > 0 } ? scalar.Text : null;
}
