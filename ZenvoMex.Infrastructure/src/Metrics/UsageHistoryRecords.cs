using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>
/// How a <see cref="UsageHistory"/> is written down: each series under its key's text, each point
/// as six numbers - its instant in Unix milliseconds, average and peak CPU in millicores, average
/// and peak memory in bytes, and how many samples it holds.
/// </summary>
internal static class UsageHistoryRecords
{
    /// <summary>The numbers one point takes.</summary>
    private const int NumbersPerPoint = 6;

    /// <summary>Every key parses and every list holds whole points.</summary>
    public static bool IsReadable(UsageHistoryRecord record) =>
        record.Series is not null
        && record.Series.All(series => UsageSeriesKey.Parse(series.Key) is not null
            && series.Value is { Samples: not null, FiveMinutes: not null, Hours: not null }
            && Whole(series.Value.Samples) && Whole(series.Value.FiveMinutes) && Whole(series.Value.Hours));

    /// <summary>Every key parses and every list holds whole points.</summary>
    public static bool IsReadable(UsageChangeRecord change) =>
        change.Samples is not null
        && change.Samples.All(series => UsageSeriesKey.Parse(series.Key) is not null && series.Value is not null && Whole(series.Value));

    /// <summary>The history the record holds, with the samples the changes added after it.</summary>
    public static UsageHistory HistoryOf(UsageHistoryRecord record, IReadOnlyList<UsageChangeRecord> changes)
    {
        var history = UsageHistory.Of(record.Series.Select(series => new UsageSeries
        {
            Key = UsageSeriesKey.Parse(series.Key)!,
            Samples = PointsOf(series.Value.Samples),
            FiveMinutes = PointsOf(series.Value.FiveMinutes),
            Hours = PointsOf(series.Value.Hours),
        }));

        // A point the history already covers is refused by Add, so a change written twice is read once.
        foreach (var change in changes)
        {
            foreach (var series in change.Samples)
            {
                var key = UsageSeriesKey.Parse(series.Key)!;
                foreach (var point in PointsOf(series.Value))
                {
                    history.Add(key, point);
                }
            }
        }

        return history;
    }

    /// <summary>The whole history, written for <paramref name="context"/>.</summary>
    public static UsageHistoryRecord RecordOf(string context, UsageHistory history) => new()
    {
        Context = context,
        Series = history.Series().ToDictionary(
            series => series.Key.Value,
            series => new UsageSeriesRecord
            {
                Samples = NumbersOf(series.Samples),
                FiveMinutes = NumbersOf(series.FiveMinutes),
                Hours = NumbersOf(series.Hours),
            },
            StringComparer.Ordinal),
    };

    /// <summary>
    /// The samples added since <paramref name="revision"/>; <see langword="null"/> when the history
    /// no longer holds them all, and the whole history must be written instead.
    /// </summary>
    public static UsageChangeRecord? ChangeOf(UsageHistory history, long revision) =>
        history.SamplesSince(revision) is { } newer
            ? new UsageChangeRecord
            {
                Samples = newer.ToDictionary(series => series.Key.Value, series => NumbersOf(series.Samples), StringComparer.Ordinal),
            }
            : null;

    private static bool Whole(IReadOnlyList<long> numbers) => numbers.Count % NumbersPerPoint == 0;

    private static IReadOnlyList<long> NumbersOf(IReadOnlyList<UsagePoint> points) =>
    [
        .. points.SelectMany(point => new[]
        {
            point.At.ToUnixTimeMilliseconds(),
            point.AverageCpu.Millicores,
            point.MaxCpu.Millicores,
            point.AverageMemory.Bytes,
            point.MaxMemory.Bytes,
            (long)point.Samples,
        }),
    ];

    private static IReadOnlyList<UsagePoint> PointsOf(IReadOnlyList<long> numbers) =>
    [
        .. numbers.Chunk(NumbersPerPoint).Select(point => new UsagePoint
        {
            At = DateTimeOffset.FromUnixTimeMilliseconds(point[0]),
            AverageCpu = Cpu.FromMillicores(point[1]),
            MaxCpu = Cpu.FromMillicores(point[2]),
            AverageMemory = Memory.FromBytes(point[3]),
            MaxMemory = Memory.FromBytes(point[4]),
            Samples = (int)point[5],
        }),
    ];
}
