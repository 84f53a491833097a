using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Ui.Components.Editor.Assists;

/// <summary>
/// Документирует литеральные значения <a href="https://en.wikipedia.org/wiki/Universally_unique_identifier">UUID</a> и отметки времени:
/// вид значения – в заголовке, момент времени, по эпохе <c>Unix</c> или
/// <a href="https://en.wikipedia.org/wiki/Gregorian_calendar">григорианскому календарю</a>, – в тексте подсказки.
/// Только сведения по документу, без обращения к бэкенду.
/// </summary>
public sealed partial class ValueHints(IStringLocalizer<ValueHints> strings, TimeProvider clock)
{
	/// <summary>
	/// Returns one hint per quoted UUID or 10- or 13-digit timestamp in text, in document order;
	/// empty text gives an empty list.
	/// </summary>
	public IReadOnlyList<CodeHint> Of(string text)
	{
		ArgumentNullException.ThrowIfNull(text);
		return [.. Values(text).Select(value => new CodeHint
		{
			Line = value.Line,
			Text = value.Instant is null ? value.Kind : strings["ValueHints_WithInstant", value.Kind, value.Instant],
		})];
	}

	/// <summary>
	/// Finds the value whose span on the line contains the column; columns are one-based and
	/// EndColumn is exclusive.
	/// </summary>
	public CodeDocumentation? At(CodeLocation location)
	{
		ArgumentNullException.ThrowIfNull(location);
		return Values(location.Text)
			.FirstOrDefault(value => value.Line == location.Line && location.Column >= value.Column && location.Column < value.EndColumn) is { } hint
			? new()
			{
				Header = hint.Kind,
				Text = hint.Instant,
				Style = CodeDocumentationStyle.Info,
			}
			: null;
	}

	/// <summary>
	/// Истинно, когда <paramref name="character"/> – буквенно-цифровой либо один из символов
	/// <c>+ - . _</c>: смежный символ образует идентификатор иной сущности.
	/// </summary>
	private static bool Glues(char character) =>
		char.IsLetterOrDigit(character) || character switch
		{
			'+' or '-' or '.' or '_' => true,
			_ => false,
		};

	/// <summary>
	/// Истинно, когда <paramref name="text"/> соответствует пяти группам UUID через тире, где каждый разряд вне тире –
	/// шестнадцатеричный.
	/// </summary>
	private static bool IsUuid(ReadOnlySpan<char> text)
	{
		// 36 characters: hex groups of 8, 4, 4, 4 and 12 with four dashes between them.
		if (text.Length is not 8 + 1 + 4 + 1 + 4 + 1 + 4 + 1 + 12)
			return false;

		for (var index = 0; index < text.Length; index++)
		{
			// Dashes sit only at 8, 13, 18 and 23; every other position must be an ASCII hex
			// digit.
			if (index is 8 or 13 or 18 or 23 ? text[index] is not '-' : !char.IsAsciiHexDigit(text[index]))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Находит в <paramref name="text"/> UUID в кавычках и отметки времени <c>Unix</c> со строкой и колонками,
	/// отсчитываемыми от единицы.
	/// </summary>
	private IEnumerable<Value> Values(string text)
	{
		// Lines and columns count from one; start is the offset where the current line begins.
		var line = 1;
		var start = 0;
		for (var offset = 0; offset < text.Length; offset++)
		{
			var character = text[offset];
			if (character is '\n')
			{
				line++;
				start = offset + 1;
				continue;
			}

			// The closing quote sits at offset 37, so a 38-character quoted run such as
			// "xxxxxxxx-…" is tested.
			if (character is '"' && offset + 36 + 1 < text.Length && text[offset + 36 + 1] is '"' && IsUuid(text.AsSpan(offset + 1, 36)))
			{
				if (UuidOf(text.AsSpan(offset + 1, 36)) is { } hint)
					yield return hint with { Line = line, Column = offset - start + 1, EndColumn = offset - start + 36 + 3 };

				// Skips the whole quoted UUID so its hex digits are never scanned as a timestamp.
				offset += 36 + 1;
				continue;
			}

			// A digit run starts a timestamp only when nothing gluing precedes it, so
			// "v1700000000" or "1.5" is ignored.
			if (char.IsAsciiDigit(character) && (offset is 0 || !Glues(text[offset - 1])))
			{
				var end = offset;
				while (end < text.Length && char.IsAsciiDigit(text[end]))
					end++;

				// The run must also end at text end or at a non-gluing character.
				if ((end == text.Length || !Glues(text[end]))
					&& EpochOf(text.AsSpan(offset, end - offset)) is { } hint)
					yield return hint with { Line = line, Column = offset - start + 1, EndColumn = end - start + 1 };

				// The loop's increment then moves to the first character after the digit run.
				offset = end - 1;
			}
		}
	}

	private Value? EpochOf(ReadOnlySpan<char> text) =>
		text is { Length: 10 or 13 } && text[0] is not '0' && long.Parse(text, System.Globalization.CultureInfo.InvariantCulture) is var magnitude
			? text.Length is 10
				? Hinted(strings["ValueHints_EpochSeconds"], DateTimeOffset.FromUnixTimeSeconds(magnitude))
				: Hinted(strings["ValueHints_EpochMilliseconds"], DateTimeOffset.FromUnixTimeMilliseconds(magnitude))
			: null;

	private Value Hinted(string kind, DateTimeOffset instant) => new()
	{
		Kind = kind,
		Instant = TimeZoneInfo.ConvertTime(instant, clock.LocalTimeZone).ToString("G", System.Globalization.CultureInfo.CurrentCulture),
		Line = 0,
		Column = 0,
		EndColumn = 0,
	};

	private static readonly DateTimeOffset GregorianReform =
		new DateTime(1582, 10, 15, 0, 0, 0, DateTimeKind.Utc);

	private static readonly long LatestMilliseconds = DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();

	private sealed record Value
	{
		public required string Kind { get; init; }

		public string? Instant { get; init; }

		public required int Line { get; init; }

		public required int Column { get; init; }

		public required int EndColumn { get; init; }
	}
}
