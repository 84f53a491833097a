/*
 * Builds the problems drawn in the manifest editor from two sources: validation problems found in
 * the YAML and the marks passed in with the query. The handler validates the YAML through the
 * query's Validate delegate, maps each result to an editor problem with a localized message, and
 * merges those with the marks ordered by position. Its result keeps the YAML and the found
 * problems, so the next query can pass it back as Previous and skip validating text that has not
 * changed.
 */
using Jalronor.Sdk.Ui.Components.Editor;
using Microsoft.Extensions.Localization;
using ZenvoMex.Contracts.Resources;
using SdkQueryHandler = Jalronor.Sdk.Application.Handlers.IQueryHandler<
	ZenvoMex.Ui.Components.Editor.DrawManifestProblems,
	ZenvoMex.Ui.Components.Editor.ManifestProblemsDrawn>;

namespace ZenvoMex.Ui.Components.Editor;

internal sealed record DrawManifestProblems : Jalronor.Sdk.Application.Queries.IQuery<ManifestProblemsDrawn>
{
	public required string Yaml { get; init; }

	public Func<string, CancellationToken, Task<IReadOnlyList<ManifestProblem>>>? Validate { get; init; }

	public required IReadOnlyList<CodeProblem> Marks { get; init; }

	/// <summary>
	/// The result of an earlier round; its problems are reused when its
	/// YAML is the same as this one.
	/// </summary>
	public ManifestProblemsDrawn? Previous { get; init; }
}

internal sealed class DrawManifestProblemsHandler(IStringLocalizer<ManifestEditor> text)
	: SdkQueryHandler
{
	/// <inheritdoc />
	public async Task<ManifestProblemsDrawn> HandleAsync(DrawManifestProblems query, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);

		// an unchanged YAML finds the same problems again
		if (query.Previous is { } previous && string.Equals(previous.Yaml, query.Yaml, StringComparison.Ordinal))
		{
			// Validate is not called on this path; only the current marks are merged with the
			// earlier problems.
			return new ManifestProblemsDrawn
			{
				Yaml = query.Yaml,
				Found = previous.Found,
				Marks = query.Marks,
				Drawn = Together(previous.Found, query.Marks)
			};
		}

		// Without a Validate delegate, found stays null and only the marks are drawn.
		IReadOnlyList<ManifestProblem>? problems = query.Validate is null ? null : await query.Validate(query.Yaml, cancellationToken).ConfigureAwait(false);
		List<CodeProblem>? found = ShownAll(problems);

		return new ManifestProblemsDrawn
		{
			Yaml = query.Yaml,
			Found = found,
			Marks = query.Marks,
			Drawn = Together(found, query.Marks)
		};
	}

	/// <summary>
	/// Both at once, in the YAML's own order so a fresh problem's range
	/// lands where its line is rather than after everything else.
	/// </summary>
	private static IReadOnlyList<CodeProblem> Together(IReadOnlyList<CodeProblem>? found, IReadOnlyList<CodeProblem> marks)
	{
		// With no marks, found comes back as it is, unsorted and possibly null.
		if (marks.Count is 0)
		{
			return found!;
		}

		var problems = new List<CodeProblem>((found?.Count ?? 0) + marks.Count);

		if (found is not null)
		{
			problems.AddRange(found);
		}

		problems.AddRange(marks);

		// OrderBy is stable, so at the same line and column a found problem stays ahead of a mark;
		// a found problem at 3:1 and a mark at 1:5 are drawn mark first.
		return [.. problems.OrderBy(problem => problem.Line).ThenBy(problem => problem.Column)];
	}

	/// <summary>
	/// Every problem, in the editor's terms.
	/// </summary>
	private List<CodeProblem>? ShownAll(IReadOnlyList<ManifestProblem>? problems)
	{
		if (problems is null)
		{
			return null;
		}

		var shown = new List<CodeProblem>(problems.Count);

		foreach (ManifestProblem problem in problems)
		{
			shown.Add(Shown(problem));
		}

		return shown;
	}

	/// <summary>
	/// Any severity other than Warning becomes an error, any kind not listed gets the wrong-type
	/// message, a missing message or subject is passed as an empty string, and the range is copied
	/// as is.
	/// </summary>
	private CodeProblem Shown(ManifestProblem problem) => new()
	{
		Severity = problem.Severity is ManifestProblemSeverity.Warning ? CodeProblemSeverity.Warning : CodeProblemSeverity.Error,
		Message = problem.Kind switch
		{
			ManifestProblemKind.Syntax => text["ManifestEditor_Problem_Syntax", problem.Message ?? string.Empty],
			ManifestProblemKind.UnknownField => text["ManifestEditor_Problem_UnknownField", problem.Subject ?? string.Empty],
			ManifestProblemKind.MissingField => text["ManifestEditor_Problem_MissingField", problem.Subject ?? string.Empty],
			ManifestProblemKind.NotAllowed => text["ManifestEditor_Problem_NotAllowed", problem.Subject ?? string.Empty, string.Join(", ", problem.Allowed)],
			_ => text["ManifestEditor_Problem_WrongType", TypeOf(problem.Expected)]
		},
		Line = problem.Line,
		Column = problem.Column,
		EndLine = problem.EndLine,
		EndColumn = problem.EndColumn
	};

	/// <summary>
	/// A null or unlisted type is named as an object.
	/// </summary>
	private string TypeOf(ManifestValueType? type) => type switch
	{
		ManifestValueType.Array => text["ManifestEditor_Type_Array"],
		ManifestValueType.String => text["ManifestEditor_Type_String"],
		ManifestValueType.Integer => text["ManifestEditor_Type_Integer"],
		ManifestValueType.Number => text["ManifestEditor_Type_Number"],
		ManifestValueType.Boolean => text["ManifestEditor_Type_Boolean"],
		ManifestValueType.IntegerOrString => text["ManifestEditor_Type_IntegerOrString"],
		_ => text["ManifestEditor_Type_Object"]
	};
}
