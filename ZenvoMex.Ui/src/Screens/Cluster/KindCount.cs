using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// One kind's counting watch, keyed by the context and namespace it counted against.
/// </summary>
internal sealed class KindCount
{
	/// <remarks>Read and written through <see cref="Volatile"/>.</remarks>
	private ResourceCount _last;

	public required string Context { get; init; }
	public required string Namespace { get; init; }

	/// <summary>
	/// Created with the count and owned by it; cancelling it ends this kind's watch.
	/// </summary>
	public CancellationTokenSource Watch { get; } = new();

	/// <summary>
	/// Starts completed, so awaiting it before any watch starts returns at once.
	/// </summary>
	public Task Counting { get; set; } = Task.CompletedTask;

	/// <summary>
	/// Volatile access lets the counting task write and the screen read without a lock.
	/// </summary>
	public ResourceCount Last
	{
		get => Volatile.Read(in _last);
		set => Volatile.Write(ref _last, value);
	}
}
