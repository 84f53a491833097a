/*
 * Keeps the saved dashboards in a JSON file through DesktopJsonFile and converts between its
 * on-disk records and domain Dashboard objects in both directions. Reads parse a record once and
 * cache the resulting list against that record instance, so repeated reads of the same record hand
 * back the same list. Updates run the caller's change on the current dashboards inside the file's
 * own update, then write back a record built from the result. A record whose chart formats name no
 * defined format, or whose boards repeat an id or a name, fails the validator given to the file
 * and reads as no dashboards.
 */
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Domain.Dashboards;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Dashboards;

/// <summary>dashboards.json in the user's data folder.</summary>
internal sealed class DashboardsFile : IDashboardsStore
{
    public const string FileName = "dashboards.json";

    private readonly DesktopJsonFile<DashboardsRecord> _file;

    /// <summary>The last parse of the file, to hand the same list back while the file sits unchanged.</summary>
    private Read? _read;

    public DashboardsFile(IAppDataFolder folder, TimeProvider time, ILogger<DashboardsFile> log)
    {
        _file = new DesktopJsonFile<DashboardsRecord>(
            folder,
            FileName,
            DashboardsJsonContext.Default.DashboardsRecord,
            DashboardsRecord.Empty,
            time,
            log,
            // Only a record whose contents parse into dashboards is accepted.
            record => DashboardsOf(record) is not null);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Dashboard>> ReadAsync(CancellationToken cancellationToken)
    {
        DesktopJsonReading<DashboardsRecord> reading = await _file.ReadAsync(cancellationToken)
            .ConfigureAwait(continueOnCapturedContext: false);
        // Volatile access lets concurrent readers see a fully built Read without a lock; two
        // racing readers may both parse, and the last write wins at the cost of one repeated
        // parse.
        Read? read = Volatile.Read(ref _read);

        // The cache is matched by reference, so any other record instance is parsed again, even
        // one with equal contents.
        if (read is null || !ReferenceEquals(read.Record, reading.Value))
        {
            // A record that fails DashboardsOf reads as an empty list rather than an error.
            read = new Read { Record = reading.Value, Dashboards = DashboardsOf(reading.Value) ?? [] };
            Volatile.Write(ref _read, read);
        }

        return read.Dashboards;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Dashboard>> UpdateAsync(
        Func<IReadOnlyList<Dashboard>, IReadOnlyList<Dashboard>> change,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);

        // Assigned inside the callback, so the caller gets this empty list if the file never runs
        // it, and the last result if it runs more than once.
        IReadOnlyList<Dashboard> changed = [];
        await _file.UpdateAsync(
            record =>
            {
                // A stored record that fails DashboardsOf hands the change an empty list, so its
                // result replaces those contents when written.
                changed = change(DashboardsOf(record) ?? []);
                return RecordOf(changed);
            },
            cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        return changed;
    }

    /// <summary>
    /// Stores each format by its enum name, the form DashboardsOf parses back.
    /// </summary>
    private static DashboardsRecord RecordOf(IReadOnlyList<Dashboard> dashboards) => new()
    {
        Dashboards =
        [
            .. dashboards.Select(dashboard => new DashboardRecord
            {
                Id = dashboard.Id,
                Name = dashboard.Name,
                Charts =
                [
                    .. dashboard.Charts.Select(chart => new DashboardChartRecord
                    {
                        Id = chart.Id,
                        Title = chart.Title,
                        Query = chart.Query,
                        Format = chart.Format.ToString(),
                        Legend = chart.Legend
                    })
                ]
            })
        ]
    };

    /// <summary>The dashboards of a record, or null when the record cannot name its own contents.</summary>
    private static IReadOnlyList<Dashboard>? DashboardsOf(DashboardsRecord record)
    {
        try
        {
            // A throw anywhere in the projection discards the whole list. TryParse also accepts
            // numeric text such as "42", which IsDefined then rejects. Boards named "Sales" and
            // "sales" give one case-insensitive distinct name against a count of two, so the
            // result is null.
            List<Dashboard> dashboards = [.. record.Dashboards.Select(dashboard => new Dashboard
            {
                Id = dashboard.Id,
                Name = dashboard.Name,
                Charts =
                [
                    .. dashboard.Charts.Select(chart => new DashboardChart
                    {
                        Id = chart.Id,
                        Title = chart.Title,
                        Query = chart.Query,
                        Format = Enum.TryParse<DashboardChartFormat>(chart.Format, out DashboardChartFormat format)
                                 && Enum.IsDefined(format)
                            ? format
                            : throw new ArgumentException($"No format of a chart is named {chart.Format}."),
                        Legend = chart.Legend
                    })
                ]
            })];

            // Two boards with the same id, or with the same name in any casing, are not a set the app can run.
            return dashboards.Select(d => d.Id).Distinct().Count() == dashboards.Count
                   && dashboards.Select(d => d.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count()
                   == dashboards.Count
                ? dashboards
                : null;
        }
        catch (ArgumentException)
        {
            // An unknown format ends up as the same null as a duplicate set.
            return null;
        }
    }

    /// <summary>A parse of the file, to hand the same list back while the file sits unchanged.</summary>
    private sealed record Read
    {
        /// <summary>
        /// Held only to compare by reference with the file's next reading.
        /// </summary>
        public required DashboardsRecord Record { get; init; }

        public required IReadOnlyList<Dashboard> Dashboards { get; init; }
    }
}
