namespace ZenvoMex.Ui.Screens.Cluster;

using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Terminals;
using ZenvoMex.Application.Terminals;
using Microsoft.Extensions.Logging;

/// <summary>
///     The handler of: write every chunk a pod's <see cref="ReadPodTerminal">terminal</see> produces
///     into its own terminal's feed, stop when the shell does.
/// </summary>
internal sealed partial class FollowPodTerminalIntoHandler :
	IStreamQueryHandler<FollowPodTerminalInto, PodTerminalEnded>
{
	/// <summary>The least interval between two batched writes into a terminal's feed.</summary>
	public static readonly TimeSpan TheInterval = TimeSpan.FromMilliseconds(32);

	private readonly IDispatcher dispatcher;

	private readonly TimeProvider time;

	private readonly ILogger<FollowPodTerminalIntoHandler> log;

	public FollowPodTerminalIntoHandler(
		IDispatcher dispatcher,
		TimeProvider time,
		ILogger<FollowPodTerminalIntoHandler> log)
	{
		this.dispatcher = dispatcher;
		this.time = time;
		this.log = log;
	}

	public async IAsyncEnumerable<PodTerminalEnded> Handle(
		FollowPodTerminalInto query,
		[EnumeratorCancellation] CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);
		using Batch batch = new(query.Feed, time, query.Terminal, log);

		await foreach (PodTerminalEvent next
			in dispatcher.Stream(new ReadPodTerminal { Terminal = query.Terminal }, cancellationToken).ConfigureAwait(false))
		{
			// Cancellation is checked on every event so a cancelled follow stops even while the
			// stream keeps producing.
			cancellationToken.ThrowIfCancellationRequested();

			switch (next)
			{
				// The shell wrote: hand it to the terminal, batched into at most one write per
				// interval so that what produces the output never outpaces it.
				case PodTerminalOutput output:
					batch.Add(output.Bytes);
					// Then wait until the feed has room again before reading on.
					await query.Feed.WaitForRoomAsync(cancellationToken).ConfigureAwait(false);
					break;

				// The shell went away: write what is still batched into the feed, then hand the end on.
				case PodTerminalEnded ended:
					// The end is yielded only after the last held chunks are written, so none of
					// the shell's final output is lost.
					batch.Write();
					yield return ended;
					break;
			}
		}
	}

	/// <summary>
	///     What is written into a terminal's feed once per interval, as one piece instead of a
	///     piece per chunk — and at once when the interval is up.
	/// </summary>
	private sealed class Batch(TerminalFeed feed, TimeProvider time, Guid terminal, ILogger log) : IDisposable
	{
		private readonly Lock gate = new();

		private readonly List<byte[]> waiting = [];

		private int size;

		/// <summary>
		///     The timer of the write still due, if any.
		/// </summary>
		private ITimer? due;

		private DateTimeOffset written = DateTimeOffset.MinValue;

		/// <summary>
		///     Add a chunk: write at once when the interval has already passed,
		///     hold for it otherwise — so that many chunks can go in one write.
		/// </summary>
		public void Add(byte[] bytes)
		{
			lock (gate)
			{
				waiting.Add(bytes);
				size += bytes.Length;

				// A timer is already pending, so the chunk only joins the batch and goes out with
				// that write.
				if (due is not null)
					return;

				// The first chunk ever added is written at once. Later ones wait out the rest of
				// the interval, e.g. written at 100 ms and now 110 ms gives a wait of 22 ms.
				TimeSpan wait = written == DateTimeOffset.MinValue
					? TimeSpan.Zero
					: written + TheInterval - time.GetUtcNow();

				if (wait > TimeSpan.Zero)
				{
					due = time.CreateTimer(_ => WriteDue(), null, wait, Timeout.InfiniteTimeSpan);
					return;
				}
			}

			// The write runs outside the first lock so the gate is not held across the interval
			// check. Write takes the gate again itself.
			Write();
		}

		/// <summary>
		///     Take what has waited, at once — as one piece rather than a piece per chunk.
		/// </summary>
		public void Write()
		{
			lock (gate)
			{
				// A direct write cancels the pending timer, so the same batch is never written
				// twice by a late timer.
				due?.Dispose();
				due = null;

				if (waiting.Count == 0)
					return;

				// One chunk needs no piece of its own: it is written as it is.
				byte[] chunk = waiting.Count == 1 ? waiting[0] : GC.AllocateUninitializedArray<byte>(size);

				// Many are copied into one piece, in order.
				if (waiting.Count > 1)
				{
					int at = 0;

					foreach (byte[] bytes in waiting)
					{
						Buffer.BlockCopy(bytes, 0, chunk, at, bytes.Length);
						at += bytes.Length;
					}
				}

				waiting.Clear();
				size = 0;
				// The interval is counted from the end of this write, not from when the chunk
				// arrived.
				written = time.GetUtcNow();

				// The append happens under the gate, so writes from the timer and from the reader
				// never interleave or reorder chunks.
				feed.Append(chunk);
			}
		}

		/// <summary>
		/// Disposing flushes whatever is still waiting, including when the stream stops by
		/// cancellation or failure.
		/// </summary>
		public void Dispose() => Write();

		/// <summary>
		///     The write the timer schedules: nothing awaits it, so a failure is logged here.
		/// </summary>
		private void WriteDue()
		{
			try
			{
				Write();
			}
			catch (Exception failure)
			{
				// The failure is logged and swallowed so a timer callback cannot throw. The batch
				// has already been cleared, so those bytes are dropped.
				NotWritten(log, terminal, failure);
			}
		}
	}

	[LoggerMessage(
		Level = LogLevel.Error,
		Message = "What the shell of the terminal {Terminal} wrote could not be written into its feed; " +
		          "the next chunk is written all the same.")]
	private static partial void NotWritten(ILogger log, Guid terminal, Exception failure);
}
