namespace ZenvoMex.Infrastructure.Layout;

/// <summary>The place of a tool window in a layout laid out earlier.</summary>
internal sealed record EarlierPositionRecord
{
	public required string Side
	{
		get; init;
	}

	public required int Size
	{
		get; init;
	}

	/// <summary>
	/// Read only when Side is "floating"; it names the side to dock on.
	/// </summary>
	public string? Dock
	{
		get; init;
	}

	public EarlierBoundsRecord? Bounds
	{
		get; init;
	}
}
