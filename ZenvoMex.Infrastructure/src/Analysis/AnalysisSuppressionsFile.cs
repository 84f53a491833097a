/*
 * Keeps suppressed analysis findings for every context in one JSON file, read and rewritten whole
 * through DesktopJsonFile. The file maps each context name to a list of flat SuppressionRecords.
 * SuppressionOf turns a record into a FindingSuppression, and RecordOf turns it back. The
 * constructor counts the file as readable only when every entry converts, and the null-forgiving
 * reads in ReadAsync and ChangeAsync rely on that. ChangeAsync runs the caller's function on one
 * context's suppressions inside the file's update.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Domain.Analysis;

using Jalronor.Sdk.Desktop.Storage;

using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Analysis;

/// <summary>Every context's suppressed findings, in one file.</summary>
internal sealed record AnalysisSuppressionsRecord
{
	public required IReadOnlyDictionary<string, IReadOnlyList<SuppressionRecord>> Contexts { get; init; }

	public static AnalysisSuppressionsRecord Empty { get; } = new() { Contexts = new Dictionary<string, IReadOnlyList<SuppressionRecord>>() };
}

/// <summary>One suppression: the rule, the resource it is limited to when it is, and when it was made.</summary>
internal sealed record SuppressionRecord
{
	public required string Rule { get; init; }
	public string? Kind { get; init; }
	public string? Namespace { get; init; }
	public string? Name { get; init; }
	public required DateTimeOffset At { get; init; }
}

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, RespectNullableAnnotations = true)]
[JsonSerializable(typeof(AnalysisSuppressionsRecord))]
internal sealed partial class AnalysisJsonContext : JsonSerializerContext;

/// <summary>Keeps each context's <see cref="AnalysisSuppressions"/> in <c>analysis-suppressions.json</c>.</summary>
internal sealed class AnalysisSuppressionsFile : IAnalysisSuppressionsStore
{
	public const string FileName = "analysis-suppressions.json";
	private readonly DesktopJsonFile<AnalysisSuppressionsRecord> _file;

	public AnalysisSuppressionsFile(IAppDataFolder folder, TimeProvider time, ILogger<AnalysisSuppressionsFile> log)
	{
		// A file with a rule-less entry, or a resource named only in part, is not read at all.
		_file = new(folder, FileName, AnalysisJsonContext.Default.AnalysisSuppressionsRecord, AnalysisSuppressionsRecord.Empty, time, log,
				readable: static record => record.Contexts.Values.All(static all => all.All(static each => SuppressionOf(each) is not null)));
	}

	public async Task<AnalysisSuppressions> ReadAsync(string context, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);

		AnalysisSuppressionsRecord record = (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;
		// A context missing from the file reads as AnalysisSuppressions.Empty rather than failing.
		return record.Contexts.TryGetValue(context, out var all) ? AnalysisSuppressions.Of(all.Select(each => SuppressionOf(each)!)) : AnalysisSuppressions.Empty;
	}

	public async Task ChangeAsync(string context, Func<AnalysisSuppressions, AnalysisSuppressions> change, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);
		ArgumentNullException.ThrowIfNull(change);

		await _file.UpdateAsync(record =>
		{
			var before = record.Contexts.TryGetValue(context, out var all) ? AnalysisSuppressions.Of(all.Select(each => SuppressionOf(each)!)) : AnalysisSuppressions.Empty;
			var after = change(before);
			// Nothing changed, nothing is written.
			if (ReferenceEquals(after, before))
			{
				return record;
			}

			// The change goes into a fresh ordinal copy, so the record handed in is never altered;
			// keys stay case-sensitive.
			var contexts = new Dictionary<string, IReadOnlyList<SuppressionRecord>>(record.Contexts, StringComparer.Ordinal);
			// When the result is empty the context's key is removed, so the file never stores an
			// empty list for a context.
			if (after.All.Count == 0)
			{
				contexts.Remove(context);
			}
			else
			{
				contexts[context] = [.. after.All.Select(RecordOf)];
			}

			return record with { Contexts = contexts };
		}, cancellationToken).ConfigureAwait(false);
	}

	public async Task DeleteAsync(string context, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);

		// When the context is absent the same record is returned unchanged; otherwise the
		// dictionary is rebuilt without that key.
		await _file.UpdateAsync(record => record.Contexts.ContainsKey(context) ? record with
		{
			Contexts = record.Contexts.Where(each => each.Key != context).ToDictionary(static each => each.Key, static each => each.Value, StringComparer.Ordinal),
		} : record, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// A suppression with no resource writes null kind, namespace and name, and SuppressionOf reads
	/// that shape back as rule-wide.
	/// </summary>
	private static SuppressionRecord RecordOf(FindingSuppression suppression) => new()
	{
		Rule = suppression.Rule,
		Kind = suppression.Resource?.Kind,
		Namespace = suppression.Resource?.Namespace,
		Name = suppression.Resource?.Name,
		At = suppression.At,
	};

	/// <summary>
	/// Only two shapes convert: a non-empty rule with neither kind nor name, or a non-empty rule
	/// with both a non-empty kind and a non-empty name. Anything else gives null, such as an empty
	/// rule, or a kind with no name.
	/// </summary>
	private static FindingSuppression? SuppressionOf(SuppressionRecord record) => record switch
	{
		{ Rule: [_, ..], Kind: null, Name: null } => new FindingSuppression { Rule = record.Rule, At = record.At },
		{ Rule: [_, ..], Kind: [_, ..], Name: [_, ..] } => new FindingSuppression
		{
			Rule = record.Rule,
			Resource = new SuppressedResource { Kind = record.Kind, Namespace = record.Namespace!, Name = record.Name },
			At = record.At,
		},
		_ => null,
	};
}
