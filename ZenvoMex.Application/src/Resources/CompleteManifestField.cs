using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Resources;

/* ---- Editor completions for a manifest, at a caret position ---- */

/// <summary>Reads a manifest like the others, and offers what can follow at a caret — a
/// resource kind's fields from its published schema, or a field's values.</summary>
public sealed record CompleteManifestField : IQuery<ManifestCompletion?>
{
    public required string Context { get; init; }
    public required string Yaml { get; init; }
    public int Line { get; init; }
    public int Column { get; init; }
}

/// <summary>Suggesting each resource type's schema only when its kind and apiVersion match,
/// its standard fields otherwise, or nothing while the type's still unsaved — the manifest
/// editor's Ctrl+Space completions.</summary>
internal sealed class CompleteManifestFieldHandler(
    ClusterSchemas schemas, ManifestTexts texts)
    : IQueryHandler<CompleteManifestField, ManifestCompletion?>
{
    public async Task<ManifestCompletion?> HandleAsync(
        CompleteManifestField query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var outline = texts.OutlineOf(query.Yaml);
        var type = outline.TypeAt(query.Line);
        // Without a resource type at the caret's line, no schema is read, and Suggest gets a null
        // schema.
        var schema = type is null
            ? null
            : await schemas.ReadAsync(query.Context, type, cancellationToken);
        var suggestions = outline.Suggest(new ManifestPosition { Line = query.Line, Column = query.Column }, schema);
        // A null from Suggest means nothing fits at this position, so the editor shows no list.
        if (suggestions is null) return null;
        // The reply's position is where the suggestions start (suggestions.From), not the caret,
        // so the editor replaces the text between them.
        return new ManifestCompletion
        {
            Line = suggestions.From.Line,
            Column = suggestions.From.Column,
            Options = suggestions.Items.Select(item => new ManifestCompletionOption
            {
                Text = item.Text,
                Insert = item.Insert,
                Kind = item.IsValue ? ManifestCompletionKind.Value : ManifestCompletionKind.Field,
                Type = item.Type is null ? null : ManifestValueTypes.Of(item.Type.Value)
            }).ToList()
        };
    }
}
