namespace Jalronor.Sdk.Ui.Components.Terminals;

public sealed class TerminalFeed
{
    private const long Ceiling = 4 * 1024 * 1024;

    private readonly Lock _gate = new();
    private readonly Queue<(long Id, byte[] Bytes)> _kept = new();
    private long _last;
    private long _size;
    private long _read;
    private TaskCompletionSource _room = NewRoom();

    /// <summary>Raised after every append that added bytes.</summary>
    public event Action? Appended;

    /// <summary>
    /// Everything still kept that was appended after the given cursor, as the bytes
    /// themselves and the cursor a later call should pass to pick up from where this left off.
    /// </summary>
    public (byte[] Bytes, long UpTo) Since(long cursor)
    {
        using var _ = _gate.EnterScope();

        // Chunk ids increase by one per append and start at 1, so a cursor of 0 takes everything
        // still kept.
        var bytes = _kept.Where(chunk => chunk.Id > cursor).Select(chunk => chunk.Bytes).ToArray();

        // What is handed out is read, which makes room for a writer waiting in WaitForRoomAsync.
        if (bytes.Length > 0 && _last > _read)
        {
            _read = _last;
            _room.TrySetResult();
        }

        // With nothing new, the caller's cursor is returned unchanged rather than _last, so a
        // caller cannot skip ahead past chunks that were never handed out.
        return bytes.Length is 0
            ? ([], cursor)
            : (bytes.SelectMany(chunk => chunk).ToArray(), _last);
    }

    /// <summary>Write this much, in the order received.</summary>
    public void Append(byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(bytes);

        if (bytes.Length is 0)
        {
            return;
        }

        using (_gate.EnterScope())
        {
            _kept.Enqueue((++_last, bytes));
            _size += bytes.Length;

            // Oldest chunks are dropped until the total fits within 4 MiB, but the newest is
            // always kept, even when that one chunk alone is over the cap.
            while (_size > Ceiling && _kept.Count > 1)
            {
                _size -= _kept.Dequeue().Bytes.Length;
            }
        }

        // The event is raised outside the lock, so handlers that call Since do not run while the
        // gate is held.
        Appended?.Invoke();
    }

    /// <summary>
    /// Completes once less than the 4 MiB kept is still unread, so a writer never outpaces the
    /// terminal that reads the feed and nothing is dropped unread.
    /// </summary>
    public async Task WaitForRoomAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            Task room;
            using (_gate.EnterScope())
            {
                if (Unread() < Ceiling)
                {
                    return;
                }

                if (_room.Task.IsCompleted)
                {
                    _room = NewRoom();
                }

                room = _room.Task;
            }

            await room.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>The bytes kept that no read has handed out yet; called under the gate.</summary>
    private long Unread() => _kept.Where(chunk => chunk.Id > _read).Sum(chunk => (long)chunk.Bytes.Length);

    private static TaskCompletionSource NewRoom() => new(TaskCreationOptions.RunContinuationsAsynchronously);
}
