/*
 * Answers a documentation query for the manifest field at a YAML position: the query's Describe
 * delegate finds the field, and the handler shapes it into an editor block headed by the field's
 * path, with a localized hint built from its required flag and type.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Editor;
using Microsoft.Extensions.Localization;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Components.Editor;

internal sealed record DrawManifestDocumentation : IQuery<CodeDocumentation>
{
	public required Func<string, int, int, CancellationToken, Task<ManifestFieldDocumentation?>> Describe { get; init; }
	public required string Yaml { get; init; }
	public required int Line { get; init; }
	public required int Column { get; init; }
}

internal sealed class DrawManifestDocumentationHandler(IStringLocalizer<ManifestEditor> text)
	: IQueryHandler<DrawManifestDocumentation, CodeDocumentation>
{
	/// <inheritdoc />
	public async Task<CodeDocumentation> HandleAsync(DrawManifestDocumentation query, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);

		ManifestFieldDocumentation? found = await query.Describe(query.Yaml, query.Line, query.Column, cancellationToken).ConfigureAwait(false);

		// No field at the position yields null, not an empty block.
		if (found is null)
		{
			return null!;
		}

		return new CodeDocumentation
		{
			Header = found.Path,
			Hint = HintOf(found),
			Text = found.Description
		};
	}

	private string HintOf(ManifestFieldDocumentation field)
	{
		// A typed required field puts the type inside the required text, a typed optional one
		// shows only the type, a required one without a type shows only the required text, and
		// anything else has no hint.
		return (field.Required, field.Type) switch
		{
			(true, { } type) => text["ManifestEditor_Documentation_TypeRequired", ManifestSchemaTexts.SchemaTypeOf(text, type)],
			(false, { } type) => ManifestSchemaTexts.SchemaTypeOf(text, type),
			(true, _) => text["ManifestEditor_Documentation_Required"],
			_ => null
		};
	}
}
