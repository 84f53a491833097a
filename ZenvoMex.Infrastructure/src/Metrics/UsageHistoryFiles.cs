using System.Text.Json.Serialization.Metadata;

using ZenvoMex.Application.Metrics;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Infrastructure.Storage;

using Jalronor.Sdk.Desktop.Storage;

using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>
///  Reads and writes one context's <see cref="UsageHistory"/>.
/// </summary>
internal sealed class UsageHistoryFiles : ContextFiles<UsageHistory, UsageHistoryRecord, UsageChangeRecord>, IUsageHistoryStore
{
    /// <summary>	It is <c>[ApplicationData]/Telnerix/desktop/usage-history</c>. </summary>
    public const string FolderName = "usage-history";

    /// <summary>	<see cref="DesktopJsonFile{T}.UpdateAsync"/> on every record of the sampling pass does not keep up at one per second,
	///		and the read between rewrites must return backfilled history. </summary>
    public static readonly TimeSpan WritingInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// WritingInterval is passed to the base, which sets how often the history is rewritten.
    /// </summary>
    public UsageHistoryFiles(IAppDataFolder folder, TimeProvider time, ILogger<UsageHistoryFiles> log)
        : base(folder, time, log, FolderName, WritingInterval)
    {
    }

    protected override JsonTypeInfo<UsageHistoryRecord> TypeInfo => MetricsJsonContext.Default.UsageHistoryRecord;
    protected override JsonTypeInfo<UsageChangeRecord> ChangeTypeInfo => MetricsJsonContext.Default.UsageChangeRecord;
    protected override UsageHistoryRecord EmptyRecord => UsageHistoryRecord.Empty;

    /// <summary>	It is one context's usage-history file inside <see cref="ApplicationDataFolder.Desktop"/>. </summary>
    public static string FileNameOf(string context) => FileNameOf(FolderName, context);

    /// <summary>	The pass's write targets context names, so clusters never contend for one file —
	///		<see cref="DesktopJsonFile{T}.UpdateAsync"/> serializes on a desktop-wide lock. </summary>
    public static string ChangesNameOf(string context) => ChangesNameOf(FolderName, context);

    /// <summary>
    /// Record and change validation live in UsageHistoryRecords so these overrides and other
    /// readers share one rule.
    /// </summary>
    protected override bool IsReadable(UsageHistoryRecord record) => UsageHistoryRecords.IsReadable(record);
    /// <summary>
    /// ContextOf lets the base match a loaded record against the context it was asked for.
    /// </summary>
    protected override string ContextOf(UsageHistoryRecord record) => record.Context;
    protected override bool IsReadable(UsageChangeRecord change) => UsageHistoryRecords.IsReadable(change);

    /// <summary>
    /// History is rebuilt from the last full record plus the change records that came after it, so
    /// samples added between rewrites still come back on read.
    /// </summary>
    protected override UsageHistory ValueOf(UsageHistoryRecord record, IReadOnlyList<UsageChangeRecord> changes) => UsageHistoryRecords.HistoryOf(record, changes);
    protected override UsageHistory NewValue() => new();
    protected override UsageHistoryRecord RecordOf(string context, UsageHistory value) => UsageHistoryRecords.RecordOf(context, value);
    /// <summary>
    /// StampOf and Stamped let the base tell which revision a record holds when it decides which
    /// changes to apply.
    /// </summary>
    protected override string StampOf(UsageHistoryRecord record) => record.Stamp;
    protected override UsageHistoryRecord Stamped(UsageHistoryRecord record, string stamp) => record with { Stamp = stamp };
    protected override long RevisionOf(UsageHistory value) => value.Revision;
    /// <summary>
    /// A change record carries only what was added since the given revision, keeping the writes
    /// between full rewrites small.
    /// </summary>
    protected override UsageChangeRecord ChangeOf(UsageHistory value, long revision) => UsageHistoryRecords.ChangeOf(value, revision);
}
