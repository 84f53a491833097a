/*
 * Shows a rightsizing recommendation as a three-row table comparing current and recommended CPU
 * request, memory request and memory limit, and describes how much history it rests on and where
 * that history came from. OnParametersSet builds the rows once for each new Recommendation. It
 * leaves them null unless the outcome is Recommended and recommended values exist. Missing amounts
 * appear as a dash. Each row also keeps its raw amounts and a data attribute name, which AmountOf
 * turns into an attribute holding the number. The static Applies lets callers decide whether the
 * recommendation changes anything.
 */
using System.CodeDom.Compiler;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Metrics;

/// <summary>
/// The rightsizing recommendation: what the container asks for now against what
/// it needs, and on how much history and from where that was read.
/// </summary>
public sealed partial class RecommendationTable : ComponentBase
{
    /// <summary>
    /// Hours per day, used by SourceOf to turn covered hours into whole days.
    /// </summary>
    private const int TheHoursNeeded = 24;

    [Inject]
    IStringLocalizer<RecommendationTable> Text
    { get; set; } = default!;

    [Inject]
    IStringLocalizer<UsageAmounts> Amounts
    { get; set; } = default!;

    [Parameter, EditorRequired]
    public required RecommendationView Recommendation { get; set; }

    /// <summary>
    /// Null when there is no recommended outcome to tabulate.
    /// </summary>
    private TableRows<Row>? _rows;
    private RecommendationView? _rowsOf;

    /// <summary>
    /// A new list of columns is created on every read, with labels taken from the current
    /// localizer.
    /// </summary>
    private IReadOnlyList<DataColumn> Columns =>
    [
        new DataColumn { Label = Text["RecommendationTable_Resource"], Width = "minmax(0, 2fr)" },
        new DataColumn { Label = Text["RecommendationTable_Current"], Numeric = true },
        new DataColumn { Label = Text["RecommendationTable_Recommended"], Numeric = true },
    ];

    protected override void OnParametersSet()
    {
        // Skips rebuilding when the same or an equal recommendation is passed again.
        if (_rowsOf == Recommendation)
        {
            return;
        }

        _rowsOf = Recommendation;
        _rows =
            Recommendation is
            {
                // Any other outcome, or a Recommended outcome without values, leaves no rows.
                Outcome: RecommendationOutcome.Recommended,
                Recommended: { } recommended,
            }
                ? TableRows<Row>.Of(
                    RowsOf(Recommendation.Current, recommended),
                    row => row.Key
                )
                : null;
    }

    private IReadOnlyList<Row> RowsOf(
        RightsizingResourcesView current,
        RightsizingResourcesView recommended
    )
    {
        // Formats millicores as cores and bytes as readable sizes through the localized amount
        // strings.
        var amounts = new UsageAmounts(Amounts);
        return
        [
            new Row("cpu-request", Text["RecommendationTable_CpuRequest"], Write(current.CpuRequestMillicores, amounts.Cores), Write(recommended.CpuRequestMillicores, amounts.Cores))
                {
                    // Names the attribute under which AmountOf writes this row's raw amount.
                    Data = "data-millicores",
                    CurrentAmount = current.CpuRequestMillicores,
                    RecommendedAmount = recommended.CpuRequestMillicores,
                },
            new Row("memory-request", Text["RecommendationTable_MemoryRequest"], Write(current.MemoryRequestBytes, amounts.Bytes), Write(recommended.MemoryRequestBytes, amounts.Bytes))
                {
                    Data = "data-bytes",
                    CurrentAmount = current.MemoryRequestBytes,
                    RecommendedAmount = recommended.MemoryRequestBytes,
                },
            new Row("memory-limit", Text["RecommendationTable_MemoryLimit"], Write(current.MemoryLimitBytes, amounts.Bytes), Write(recommended.MemoryLimitBytes, amounts.Bytes))
                {
                    Data = "data-bytes",
                    CurrentAmount = current.MemoryLimitBytes,
                    RecommendedAmount = recommended.MemoryLimitBytes,
                },
        ];
    }

    /// <summary>
    /// Yields an attribute such as data-bytes="268435456" written with invariant culture so the
    /// number does not depend on locale. It yields null when the amount is missing, so no attribute
    /// is added.
    /// </summary>
    private static IReadOnlyDictionary<string, object>? AmountOf(Row row, long? amount) =>
        amount is {} value
            ? new Dictionary<string, object>
            {
                [row.Data] = value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            }
            : null;

    private static string Write(long? amount, Func<long, string> write) =>
        amount is {} value ? write(value) : "—";

    private LocalizedString SourceOf(RecommendationView recommendation)
    {
        // Rounds covered hours to whole days, halves away from zero, never below one: 36 hours
        // gives 1.5 and so 2 days, and 11 hours gives 0 and so 1 day.
        var days = Math.Max(
            1,
            (int)
                Math.Round(recommendation.CoveredHours / (double)TheHoursNeeded, MidpointRounding.AwayFromZero)
        );
        var duration =
            days == 1
                ? Text["RecommendationTable_OneDay"].Value
                : Text["RecommendationTable_Days", days].Value;
        // The endpoint is named only when the source is Prometheus and an endpoint is present;
        // otherwise the text says sampled history.
        if (recommendation is { Source: UsageSourceKind.Prometheus, Prometheus: { } endpoint })
        {
            return Text["RecommendationTable_FromPrometheus", duration, endpoint.Name];
        }

        return Text["RecommendationTable_Sampled", duration];
    }

    /// <summary>
    /// Whether <paramref name="recommendation"/> can be applied: it recommends values, and one of them differs from
    /// what the container declares now.
    /// </summary>
    public static bool Applies(RecommendationView recommendation) =>
        recommendation is { Outcome: RecommendationOutcome.Recommended, Recommended: { } recommended }
        && (Differs(recommended.CpuRequestMillicores, recommendation.Current.CpuRequestMillicores)
            || Differs(recommended.MemoryRequestBytes, recommendation.Current.MemoryRequestBytes)
            || Differs(recommended.MemoryLimitBytes, recommendation.Current.MemoryLimitBytes));

    /// <summary>
    /// A missing recommended value never counts as a difference, while a recommended value against
    /// a missing current value does.
    /// </summary>
    private static bool Differs(long? recommended, long? current) => recommended is { } value && value != current;

    /// <summary>
    /// Key identifies the row for TableRows, and Current and Recommended are the formatted texts
    /// shown in the cells.
    /// </summary>
    internal sealed record Row(string Key, string Label, string Current, string Recommended)
    {
        public required string Data { get; init; }
        /// <summary>
        /// The raw amounts stay nullable so that AmountOf can omit the attribute when there is no
        /// value.
        /// </summary>
        public required long? CurrentAmount { get; init; }
        public required long? RecommendedAmount { get; init; }
    }
}
