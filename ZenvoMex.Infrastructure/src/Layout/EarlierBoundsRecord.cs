namespace ZenvoMex.Infrastructure.Layout;

/// <summary>Where a floating tool window stood in a layout laid out earlier, and how large it was.</summary>
internal sealed record EarlierBoundsRecord
{
	public required int X
	{
		get; init;
	}

	public required int Y
	{
		get; init;
	}

	public required int Width
	{
		get; init;
	}

	public required int Height
	{
		get; init;
	}
}
