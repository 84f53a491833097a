using Jalronor.Sdk.Desktop.Storage;
using ZenvoMex.Application.Timeline;
using ZenvoMex.Domain.Timeline;
using ZenvoMex.Infrastructure.Storage;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization.Metadata;

namespace ZenvoMex.Infrastructure.Timeline;

// The timeline's files under timeline/: one snapshot per context plus its change record, handled by the
// generic ContextFiles. The log read back is pruned before it is handed out.
internal sealed class TimelineFiles(IAppDataFolder folder, TimeProvider time, ILogger<TimelineFiles> log)
    : ContextFiles<TimelineLog, TimelineRecord, TimelineChangeRecord>(folder, time, log, FolderName, WritingInterval),
    ITimelineStore
{
    /// <summary>
    /// Both the base class and the static name helpers build paths from this folder name, so
    /// changing it leaves files already written under the old name unread.
    /// </summary>
    public const string FolderName = "timeline";

    /// <summary>
    /// Passed to the base as its writing interval; one minute matches the at-most-once-a-minute
    /// write rate.
    /// </summary>
    public static readonly TimeSpan WritingInterval = TimeSpan.FromMinutes(1L);

    protected override JsonTypeInfo<TimelineRecord> TypeInfo => TimelineJsonContext.Default.TimelineRecord;

    protected override JsonTypeInfo<TimelineChangeRecord> ChangeTypeInfo => TimelineJsonContext.Default.TimelineChangeRecord;

    protected override TimelineRecord EmptyRecord => TimelineRecord.Empty;

    public static string FileNameOf(string context) => FileNameOf(FolderName, context);

    public static string ChangesNameOf(string context) => ChangesNameOf(FolderName, context);

    protected override bool IsReadable(TimelineRecord record) => TimelineRecords.IsReadable(record);

    protected override string ContextOf(TimelineRecord record) => record.Context;

    protected override bool IsReadable(TimelineChangeRecord change) => TimelineRecords.IsReadable(change);

    protected override TimelineLog ValueOf(TimelineRecord record, IReadOnlyList<TimelineChangeRecord> changes)
    {
        var log = TimelineRecords.LogOf(record, changes);

        // Pruning on read drops entries that aged out while the files sat on disk, so callers
        // never see a window older than the current clock allows. The injected TimeProvider lets
        // tests fix that clock.
        log.Prune(Time.GetUtcNow());
        return log;
    }

    protected override TimelineLog NewValue() => new TimelineLog();

    protected override TimelineRecord RecordOf(string context, TimelineLog value) => TimelineRecords.RecordOf(context, value);

    protected override string StampOf(TimelineRecord record) => record.Stamp;

    /// <summary>
    /// The with-expression yields a new record that keeps every field but Stamp, so the record
    /// passed in stays unchanged.
    /// </summary>
    protected override TimelineRecord Stamped(TimelineRecord record, string stamp) => record with { Stamp = stamp };

    protected override long RevisionOf(TimelineLog value) => value.Revision;

    protected override TimelineChangeRecord ChangeOf(TimelineLog value, long revision) => TimelineRecords.ChangeOf(value, revision);

    // The write is a second pass over what the value holds: prune it so what lands is the window that
    // survives -- what the read applies too.
    protected override void Prepare(TimelineLog value) => value.Prune(Time.GetUtcNow());
}
