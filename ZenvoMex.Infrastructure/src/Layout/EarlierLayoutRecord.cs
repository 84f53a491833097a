/*
 * Holds one earlier arrangement as init-only values that may each be null: string-keyed positions,
 * two single positions, two sizes and nested maps.
 */
namespace ZenvoMex.Infrastructure.Layout;

/// <summary>An arrangement the application laid out earlier.</summary>
internal sealed record EarlierLayoutRecord
{
	public IReadOnlyDictionary<string, EarlierPositionRecord>? Windows
	{
		get; init;
	}

	public EarlierPositionRecord? Resources
	{
		get; init;
	}

	public EarlierPositionRecord? Logs
	{
		get; init;
	}

	public int? ResourcesWidth
	{
		get; init;
	}

	public int? LogsHeight
	{
		get; init;
	}

	/// <summary>
	/// Maps each outer key to an inner string-to-int map.
	/// </summary>
	public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>>? Columns
	{
		get; init;
	}
}
