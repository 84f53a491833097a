using System.Text.Json;

namespace ZenvoMex.Infrastructure.Layout;

/// <summary>The layouts laid out earlier, in the contexts too.</summary>
internal sealed record EarlierLayoutsRecord
{
	/// <summary>
	/// When null, the top-level sizes stand in for it, provided Clusters is null too.
	/// </summary>
	public EarlierLayoutRecord? Default
	{
		get; init;
	}

	/// <summary>
	/// Kept raw so each cluster can be parsed and rejected on its own.
	/// </summary>
	public IReadOnlyDictionary<string, JsonElement>? Clusters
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
}
