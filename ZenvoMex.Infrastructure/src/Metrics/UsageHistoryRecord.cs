namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>	One context's persisted usage history. </summary>
internal sealed record UsageHistoryRecord
{
	/// <summary>
	/// The file's context, stored so the base can check it against the context being read; Empty
	/// leaves it as an empty string.
	/// </summary>
	public required string Context { get; init; }

	/// <summary>	The revision this record was read or written as — null on a record no write has yet produced. </summary>
	public string? Stamp { get; init; }

	/// <summary>
	/// Keyed by metric name, like UsageChangeRecord.Samples.
	/// </summary>
	public required IReadOnlyDictionary<string, UsageSeriesRecord> Series { get; init; }

	public static UsageHistoryRecord Empty { get; } = new() { Context = string.Empty, Series = new Dictionary<string, UsageSeriesRecord>() };

}
