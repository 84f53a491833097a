/*
 * Answers a manifest completion query by running the query's own Complete delegate on its YAML and
 * caret position, then turning each option found into an editor completion option with a localized
 * type label.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Editor;
using Microsoft.Extensions.Localization;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Components.Editor;

internal sealed class DrawManifestCompletionHandler(IStringLocalizer<ManifestEditor> text)
	: IQueryHandler<DrawManifestCompletion, CodeCompletion>
{
	/// <inheritdoc />
	public async Task<CodeCompletion> HandleAsync(DrawManifestCompletion query, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);

		ManifestCompletion? found = await query.Complete(query.Yaml, query.Line, query.Column, cancellationToken).ConfigureAwait(false);

		// When the delegate finds nothing, the caller gets null rather than an empty completion.
		if (found is null)
		{
			return null!;
		}

		var shown = new List<CodeCompletionOption>(found.Options.Count);

		foreach (ManifestCompletionOption option in found.Options)
		{
			// Options without a type get no detail text.
			shown.Add(new CodeCompletionOption
			{
				Label = option.Text,
				Insert = option.Insert,
				Detail = option.Type is { } type ? ManifestSchemaTexts.SchemaTypeOf(text, type) : null,
				IsValue = option.Kind == ManifestCompletionKind.Value
			});
		}

		return new CodeCompletion { Line = found.Line, Column = found.Column, Options = shown };
	}
}
