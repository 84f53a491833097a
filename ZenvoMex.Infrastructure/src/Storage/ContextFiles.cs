using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Storage;

internal abstract class ContextFiles<TValue, TRecord, TChange> : IAsyncDisposable, IDisposable
    where TValue : class where TRecord : class where TChange : class
{
    // Past this many bytes of changes, or the payload's own length if larger, a save
    // compacts: the payload is written fresh and the log empties.
    public const int MostChanges = 1024 * 1024;

    // What the log is called in place of the payload's .json.
    private const string TheChangesExtension = ".changes";

    // One per line, so a change can be skipped whole when a later one is damaged.
    private const byte TheEndOfALine = (byte)'\n';

    private readonly IAppDataFolder _folder;
    private readonly ILogger _log;
    private readonly string _folderName;
    private readonly TimeSpan _interval;
    private readonly ConcurrentDictionary<string, Kept> _kept = new(StringComparer.Ordinal);

    protected ContextFiles(IAppDataFolder folder, TimeProvider time, ILogger log, string folderName, TimeSpan interval)
    {
        _folder = folder;
        Time = time;
        _log = log;
        _folderName = folderName;
        _interval = interval;
    }

    protected TimeProvider Time { get; }

    // Whole value on disk, in the layout the file grew up with.
    protected abstract JsonTypeInfo<TRecord> TypeInfo { get; }

    // One change; the log holds one of these per line.
    protected abstract JsonTypeInfo<TChange> ChangeTypeInfo { get; }

    // What a missing or broken file reads as.
    protected abstract TRecord EmptyRecord { get; }

    // Whether a row that decodes as the object actually carries its fields.
    protected abstract bool IsReadable(TRecord record);
    protected abstract bool IsReadable(TChange change);

    // Whose the record is: a value is remembered only when the file says it was
    // written for that same named value, not merely a value of the same shape.
    protected abstract string ContextOf(TRecord record);
    protected abstract TValue ValueOf(TRecord record, IReadOnlyList<TChange> changes);
    protected abstract TValue NewValue();
    protected abstract TRecord RecordOf(string context, TValue value);

    // The mark a full save writes the record under; the log's first line must
    // carry the same mark for its changes to count.
    protected abstract string StampOf(TRecord record);
    protected abstract TRecord Stamped(TRecord record, string stamp);

    // Something that rises with every mutation so a value records which change
    // of it a save wrote, and the change since a given revision.
    protected abstract long RevisionOf(TValue value);
    protected abstract TChange ChangeOf(TValue value, long revision);

    // Where one context's record lives, named by a hash of the context.
    public static string FileNameOf(string folderName, string context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Only the first 16 hex characters, 64 bits of the SHA-256, name the file. For example, a
        // context becomes folderName + "/" + 16 hex digits + ".json". Keeping the context inside
        // the record lets a load tell two contexts apart if they ever share a name.
        var digest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(context)));
        return folderName + "/" + digest[..16] + ".json";
    }

    // The log beside that record.
    public static string ChangesNameOf(string folderName, string context) =>
        Path.ChangeExtension(FileNameOf(folderName, context), TheChangesExtension);

    // The value this named context stores: read off the file the first time a
    // read asks, from memory the rest of the time; a writer reads back its own writes.
    public async Task<TValue> ReadAsync(string context, CancellationToken cancellationToken)
    {
        var kept = KeptOf(context);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (kept.Value is { } value)
            {
                return value;
            }

            // File I/O runs on the thread pool while the gate is held, so a second reader waits
            // and then finds the loaded value.
            return await Task.Run(() => LoadAsync(context, kept, cancellationToken), cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    // Keeps the value in memory and writes it out only once the interval has passed
    // since the last write; the rest waits for the next such write or a flush.
    public async Task WriteAsync(string context, TValue value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(value);

        var kept = KeptOf(context);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            kept.Value = value;
            // While deleted, the value is kept for readers but nothing touches the disk.
            if (kept.Deleted)
            {
                return;
            }

            // A context never read or written has the default WrittenAt, so its first write goes
            // out at once.
            if (Time.GetUtcNow() - kept.WrittenAt >= _interval)
            {
                await WriteUnderTheGateAsync(context, kept, value, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    // A write the interval held back, out to the file now; also on disposal.
    public async Task FlushAsync(string context, CancellationToken cancellationToken)
    {
        if (!_kept.TryGetValue(context, out var kept))
        {
            return;
        }

        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (kept.Value is not { } value)
            {
                return;
            }

            if (!kept.Deleted)
            {
                await WriteUnderTheGateAsync(context, kept, value, cancellationToken).ConfigureAwait(false);
            }

            // Out of memory once out to disk; the next read loads it again.
            kept.Value = null;
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    // Removes the record and its log and keeps a fresh value in their place;
    // writes stay in memory until Resume.
    public async Task DeleteAsync(string context, CancellationToken cancellationToken)
    {
        var kept = KeptOf(context);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await Task.Run(async () =>
            {
                await using var file = FileOf(context);
                await file.DeleteAsync(cancellationToken).ConfigureAwait(false);

                var path = ChangesPathOf(context);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }, cancellationToken).ConfigureAwait(false);

            var fresh = NewValue();
            kept.Value = fresh;
            kept.Deleted = true;
            // After a delete the fresh value counts as already written, so once Resume lets writes
            // through, saving it unchanged writes nothing.
            kept.Written(fresh, RevisionOf(fresh), Time.GetUtcNow());
            kept.HasFile = false;
            kept.Stamp = null;
            kept.FileLength = 0;
            kept.ChangesLength = 0;
            kept.ChangesBroken = false;
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    // Lets writes after a delete reach the file again.
    public void Resume(string context)
    {
        if (_kept.TryGetValue(context ?? throw new ArgumentNullException(nameof(context)), out var kept))
        {
            kept.Deleted = false;
        }
    }

    // Whatever is still only in memory, out to disk before the solution goes.
    public async ValueTask DisposeAsync()
    {
        // Each context is flushed under its own gate; entries added while this runs may be missed.
        foreach (var context in _kept.Keys)
        {
            await FlushAsync(context, CancellationToken.None).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
    }

    // A hook to adjust the value before each write.
    protected virtual void Prepare(TValue value)
    {
    }

    private Kept KeptOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Every caller for one context shares one Kept and so one gate. Kept objects are never
        // removed.
        return _kept.GetOrAdd(context, static _ => new Kept());
    }

    private DesktopJsonFile<TRecord> FileOf(string context) => new(
        _folder,
        FileNameOf(_folderName, context),
        TypeInfo,
        EmptyRecord,
        Time,
        _log,
        IsReadable,
        null);

    // The full path of the log beside the record.
    private string ChangesPathOf(string context) => Path.Combine(_folder.Path, ChangesNameOf(_folderName, context));

    // Off the file as it is: a file that is missing or not this context's stands for a new value.
    private async Task<TValue> LoadAsync(string context, Kept kept, CancellationToken cancellationToken)
    {
        var file = FileOf(context);
        DesktopJsonReading<TRecord> reading;
        long payload;
        try
        {
            reading = await file.ReadAsync(cancellationToken).ConfigureAwait(false);
            // The payload length sets the compaction limit. A missing file counts as 0, which
            // leaves the 1 MB floor.
            payload = !reading.Missing && new FileInfo(file.FullPath) is { Exists: true } info ? info.Length : 0;
        }
        finally
        {
            await file.DisposeAsync();
        }

        // The payload counts only if it was read as it stands, was not moved aside, and names this
        // same context. Otherwise its log is ignored and a new value stands in.
        var own = !reading.Missing
            && reading.MovedAside == null
            && string.Equals(ContextOf(reading.Value), context, StringComparison.Ordinal);
        var stamp = own ? StampOf(reading.Value) : null;
        var (changes, changesLength, changesGood) = own
            ? await ReadChangesAsync(ChangesPathOf(context), stamp, cancellationToken).ConfigureAwait(false)
            : ([], 0L, true);

        var value = own ? ValueOf(reading.Value, changes) : NewValue();
        kept.Value = value;
        // Loading counts as a write of this instance at its current revision, so a write soon
        // after a read waits the interval, and the next save can append only the change.
        kept.Written(value, RevisionOf(value), Time.GetUtcNow());
        kept.HasFile = own;
        kept.Stamp = stamp;
        kept.FileLength = payload;
        kept.ChangesLength = changesLength;
        // A log that was not good is never appended to; the next save writes the whole record and
        // a fresh log.
        kept.ChangesBroken = !changesGood;
        return value;
    }

    // The changes a file holds, in the order they were made, and whether the log
    // is good; one with a torn or damaged line yields the lines before it.
    private async Task<(IReadOnlyList<TChange> Changes, long Length, bool Good)> ReadChangesAsync(
        string path, string? stamp, CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return ([], 0, true);
        }

        var bytes = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
        var changes = new List<TChange>();
        // IndexOf gives -1 when there is no newline, which makes position 0 and fails the check
        // below.
        var position = Array.IndexOf(bytes, TheEndOfALine) + 1;
        // The first line must be exactly the payload's stamp. A log without any newline, one
        // written under another stamp, or a record with no stamp yields no changes and is reported
        // as not good, so the next save compacts.
        if (stamp is null || position == 0 || !bytes.AsSpan(0, position - 1).SequenceEqual(Encoding.UTF8.GetBytes(stamp)))
        {
            return ([], bytes.Length, Good: false);
        }

        // Each change must end in a newline. A final line without one is treated as torn, and the
        // changes before it are still returned.
        while (position < bytes.Length)
        {
            var end = Array.IndexOf(bytes, TheEndOfALine, position);
            if (end < 0)
            {
                return (changes, bytes.Length, Good: false);
            }

            if (ChangeIn(bytes.AsSpan(position, end - position)) is not { } change)
            {
                return (changes, bytes.Length, Good: false);
            }

            changes.Add(change);
            position = end + 1;
        }

        return (changes, bytes.Length, Good: true);
    }

    private TChange? ChangeIn(ReadOnlySpan<byte> line)
    {
        try
        {
            var decoded = JsonSerializer.Deserialize(line, ChangeTypeInfo);
            // A line that decodes to null or lacks its fields counts as damaged, the same as
            // malformed JSON.
            return decoded is not null && IsReadable(decoded) ? decoded : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    // Appends the one change since the last write; or the whole value again, and the
    // log empties, where the log cannot carry it: a value other than the one last
    // written, no file of ours, a broken log or a log grown too long.
    private Task WriteUnderTheGateAsync(string context, Kept kept, TValue value, CancellationToken cancellationToken) =>
        Task.Run(async () =>
        {
            Prepare(value);
            // Held only for the very instance last written (reference equality through a weak
            // reference); an equal but different object always takes the full-record path below.
            var held = kept.IsTheOneWritten(value);
            var revision = RevisionOf(value);
            // The same instance at the revision already written has nothing new to save, so a
            // repeated write or a flush after an unchanged value costs no disk access.
            if (held && revision == kept.Revision)
            {
                return;
            }

            var path = ChangesPathOf(context);
            byte[]? lines = null;
            if (held && kept is { HasFile: true, ChangesBroken: false }
                && kept.Stamp is { } stamp
                && ChangeOf(value, kept.Revision) is { } change)
            {
                // An empty log has no header yet, so the stamp line is written ahead of this first
                // change.
                var first = kept.ChangesLength == 0;
                var bytes = JsonSerializer.SerializeToUtf8Bytes(change, ChangeTypeInfo);
                var one = new byte[bytes.Length + 1];
                bytes.CopyTo(one, 0);
                one[^1] = TheEndOfALine;
                lines = one;
                if (first)
                {
                    var header = Encoding.UTF8.GetBytes(stamp);
                    var beginning = new byte[header.Length + 1 + lines.Length];
                    header.CopyTo(beginning, 0);
                    beginning[header.Length] = TheEndOfALine;
                    lines.CopyTo(beginning, header.Length + 1);
                    lines = beginning;
                }

                // More changes than the value would take in longhand: this save
                // compacts instead.
                if (kept.ChangesLength + lines.Length > Math.Max(MostChanges, kept.FileLength))
                {
                    lines = null;
                }
            }

            if (lines is not null)
            {
                try
                {
                    // With an empty log this opens in Create mode, so leftover bytes from an older
                    // log are truncated rather than appended to.
                    await AddAsync(path, lines, first: kept.ChangesLength == 0, cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    // Whether or not part of the line reached the log, nothing more is
                    // appended to it until a full write starts a fresh one.
                    kept.ChangesBroken = true;
                    throw;
                }

                // Lengths and revision move forward only after a successful append.
                kept.ChangesLength += lines.Length;
                kept.Written(value, revision, Time.GetUtcNow());
                return;
            }

            // A fresh stamp for the whole record; the old log no longer matches it
            // and is deleted once the record is down.
            var newStamp = Guid.NewGuid().ToString("N");
            // The file is disposed before any failure is rethrown; the rethrow keeps the original
            // stack trace.
            var file = FileOf(context);
            Exception? failure = null;
            try
            {
                await file.WriteAsync(Stamped(RecordOf(context, value), newStamp), cancellationToken).ConfigureAwait(false);
                // Read back after the write so the compaction limit follows the payload's real
                // size.
                kept.FileLength = new FileInfo(file.FullPath).Length;
            }
            catch (Exception exception)
            {
                failure = exception;
            }

            if (file is not null)
            {
                await file.DisposeAsync();
            }

            if (failure is not null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }

            kept.HasFile = true;
            kept.Stamp = newStamp;
            // Marked broken before the old log is deleted: if File.Delete throws, the log still on
            // disk carries the previous stamp, and this flag keeps later saves from appending to
            // it until a full write succeeds.
            kept.ChangesBroken = true;
            kept.Written(value, revision, Time.GetUtcNow());
            File.Delete(path);
            kept.ChangesLength = 0;
            // Only reached once the stale log is gone, so the next change starts a new log under
            // the new stamp.
            kept.ChangesBroken = false;
        }, cancellationToken);

    private static async Task AddAsync(
        string path, byte[] lines, bool first, CancellationToken cancellationToken)
    {
        await using var stream = new FileStream(
            path, first ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.Read,
            bufferSize: 1, FileOptions.Asynchronous);
        await stream.WriteAsync(lines, cancellationToken).ConfigureAwait(false);
    }

    // What one context holds in memory and knows of its files, behind its gate.
    private sealed class Kept
    {
        private bool _deleted;

        public TValue? Value { get; set; }

        public DateTimeOffset WrittenAt { get; private set; }

        // The revision last written, and whether this context has a file of its own.
        public long Revision { get; private set; }

        public bool HasFile { get; set; }

        // The stamp the payload and its log carry, their lengths, and whether the log is good.
        public string? Stamp { get; set; }

        public long FileLength { get; set; }

        public long ChangesLength { get; set; }

        public bool ChangesBroken { get; set; }

        // Volatile since Resume sets it without the gate.
        public bool Deleted
        {
            get => Volatile.Read(ref _deleted);
            set => Volatile.Write(ref _deleted, value);
        }

        public void Written(TValue value, long revision, DateTimeOffset at)
        {
            // A weak reference, so remembering the last written value does not keep it alive.
            _written.SetTarget(value);
            Revision = revision;
            WrittenAt = at;
        }

        // The one this context's file was saved from, so a save of any other starts a new one.
        public bool IsTheOneWritten(TValue value) => _written.TryGetTarget(out var held) && held == value;

        private readonly WeakReference<TValue> _written = new(null!);

        public SemaphoreSlim Gate { get; } = new(1, 1);
    }
}
