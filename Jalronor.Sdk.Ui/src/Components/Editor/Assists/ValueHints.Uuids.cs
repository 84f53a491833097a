using System.Globalization;

namespace Jalronor.Sdk.Ui.Components.Editor.Assists;

public sealed partial class ValueHints
{
	/// <summary>
	/// The kind of a UUID written as 36 characters, with its instant for the time-based versions: 1 and 6
	/// count 100-nanosecond intervals from the Gregorian reform, 7 counts milliseconds from the Unix epoch.
	/// Null for a UUID that is not of the RFC 9562 variant or names no version of it.
	/// </summary>
	private Value? UuidOf(ReadOnlySpan<char> text)
	{
		// The version is the first digit of the third group, the variant the top bits of the fourth.
		var version = HexOf(text.Slice(14, 1));
		if (version is < 1 or > 8 || HexOf(text.Slice(19, 1)) is < 8 or > 11)
			return null;

		var kind = strings["ValueHints_Uuid", version];
		switch (version)
		{
			case 1:
				// time_low, time_mid, then time_hi without its version digit.
				return Hinted(kind, GregorianReform.AddTicks((HexOf(text.Slice(15, 3)) << 48) | (HexOf(text.Slice(9, 4)) << 32) | HexOf(text[..8])));
			case 6:
				// The same 60 bits, most significant first.
				return Hinted(kind, GregorianReform.AddTicks((HexOf(text[..8]) << 28) | (HexOf(text.Slice(9, 4)) << 12) | HexOf(text.Slice(15, 3))));
			case 7:
				var milliseconds = (HexOf(text[..8]) << 16) | HexOf(text.Slice(9, 4));
				return milliseconds <= LatestMilliseconds
					? Hinted(kind, DateTimeOffset.FromUnixTimeMilliseconds(milliseconds))
					: new Value { Kind = kind, Line = 0, Column = 0, EndColumn = 0 };
			default:
				return new Value { Kind = kind, Line = 0, Column = 0, EndColumn = 0 };
		}
	}

	private static long HexOf(ReadOnlySpan<char> digits) => long.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
}
