using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// One JSON record in a file of the app's folder (or of a folder within it). A write goes to a temporary file that then
/// takes the file's place, so a reader never sees half a record; a read-modify-write holds a lock
/// that every instance over the same file shares; a file that does not read as a record (or that
/// <c>readable</c> refuses) is moved aside and the empty record stands in for it.
/// </summary>
public sealed class DesktopJsonFile<TRecord> : IAsyncDisposable
    where TRecord : class
{
    static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new(StringComparer.Ordinal);

    readonly JsonTypeInfo<TRecord> _typeInfo;
    readonly TRecord _empty;
    readonly TimeProvider _time;
    readonly ILogger _log;
    readonly Func<TRecord, bool>? _readable;
    readonly Func<TRecord, TRecord>? _upgrade;
    readonly SemaphoreSlim _lock;
    (DateTime Written, long Length, TRecord Value)? _last;

    /// <param name="readable">Whether a record read from the file may be used; null takes every record.</param>
    /// <param name="upgrade">Brings a record read from the file up to date; null leaves it as read.</param>
    public DesktopJsonFile(
        IAppDataFolder folder, string fileName, JsonTypeInfo<TRecord> typeInfo, TRecord empty, TimeProvider time, ILogger log,
        Func<TRecord, bool>? readable = null, Func<TRecord, TRecord>? upgrade = null)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        if (Path.IsPathRooted(fileName) || fileName.Split('/', '\\').Any(part => part is "" or "." or ".."))
            throw new ArgumentException($"'{fileName}' is not a file within the app's folder.", nameof(fileName));
        ArgumentNullException.ThrowIfNull(typeInfo);
        ArgumentNullException.ThrowIfNull(empty);
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(log);
        FullPath = Path.Combine(folder.Path, fileName);
        _typeInfo = typeInfo;
        _empty = empty;
        _time = time;
        _log = log;
        _readable = readable;
        _upgrade = upgrade;
        _lock = Locks.GetOrAdd(FullPath, static _ => new SemaphoreSlim(1, 1));
    }

    /// <summary>The file's full path.</summary>
    public string FullPath { get; }

    /// <summary>
    /// The record in the file; while the file is unchanged, the same instance as the last read.
    /// </summary>
    public async Task<DesktopJsonReading<TRecord>> ReadAsync(CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadHeldAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task WriteAsync(TRecord record, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(record);
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await WriteHeldAsync(record, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>Replaces the record with what <paramref name="change"/> makes of it, holding the lock throughout.</summary>
    public async Task UpdateAsync(Func<TRecord, TRecord> change, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var reading = await ReadHeldAsync(cancellationToken).ConfigureAwait(false);
            var changed = change(reading.Value);
            ArgumentNullException.ThrowIfNull(changed, nameof(change));
            await WriteHeldAsync(changed, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task DeleteAsync(CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A file never written may have no folder either, where File.Delete would throw.
            if (File.Exists(FullPath)) File.Delete(FullPath);
            _last = null;
        }
        finally
        {
            _lock.Release();
        }
    }

    public ValueTask DisposeAsync()
    {
        _last = null;
        return ValueTask.CompletedTask;
    }

    async Task<DesktopJsonReading<TRecord>> ReadHeldAsync(CancellationToken cancellationToken)
    {
        var info = new FileInfo(FullPath);
        if (!info.Exists)
        {
            _last = null;
            return new DesktopJsonReading<TRecord> { Value = _empty, Missing = true };
        }
        if (_last is { } last && last.Written == info.LastWriteTimeUtc && last.Length == info.Length)
            return new DesktopJsonReading<TRecord> { Value = last.Value };
        TRecord? record;
        try
        {
            await using var stream = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            record = await JsonSerializer.DeserializeAsync(stream, _typeInfo, cancellationToken).ConfigureAwait(false);
            if (record is not null && _upgrade is not null)
                record = _upgrade(record);
        }
        catch (JsonException failure)
        {
            _log.LogWarning(failure, "{File} does not hold a record it can read.", FullPath);
            record = null;
        }
        catch (FileNotFoundException)
        {
            _last = null;
            return new DesktopJsonReading<TRecord> { Value = _empty, Missing = true };
        }
        if (record is not null && (_readable is null || _readable(record)))
        {
            _last = (info.LastWriteTimeUtc, info.Length, record);
            return new DesktopJsonReading<TRecord> { Value = record };
        }
        var aside = FullPath + "." + _time.GetUtcNow().ToString("yyyyMMdd'T'HHmmssfff", CultureInfo.InvariantCulture) + ".unreadable";
        File.Move(FullPath, aside, overwrite: true);
        _log.LogWarning("{File} could not be used and was moved aside to {Aside}.", FullPath, aside);
        _last = null;
        return new DesktopJsonReading<TRecord> { Value = _empty, Missing = true, MovedAside = aside };
    }

    async Task WriteHeldAsync(TRecord record, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FullPath)!);
        var temporary = FullPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, useAsync: true))
            {
                await JsonSerializer.SerializeAsync(stream, record, _typeInfo, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            File.Move(temporary, FullPath, overwrite: true);
        }
        finally
        {
            File.Delete(temporary);
        }
        var info = new FileInfo(FullPath);
        _last = (info.LastWriteTimeUtc, info.Length, record);
    }
}

/// <summary>What reading a record file gave.</summary>
public sealed record DesktopJsonReading<TRecord>
{
    /// <summary>The record, or the empty one when the file is missing or was moved aside.</summary>
    public required TRecord Value { get; init; }

    /// <summary>Whether no record was read from the file: it did not exist, or was moved aside.</summary>
    public bool Missing { get; init; }

    /// <summary>Where an unreadable file was moved to; null when none was.</summary>
    public string? MovedAside { get; init; }
}
