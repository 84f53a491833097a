using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Contracts.Dashboards;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Dashboards;

/// <summary>The chart form: a title, a query, a presentation, a legend, with Test and Save.</summary>
/// <remarks>
/// Null <see cref="Chart"/> adds a new one; a title or a query refused by <see cref="DashboardChecks"/>
/// stops the Save before it leaves.
/// </remarks>
public sealed partial class DashboardChartDialog
{
    /// <summary>The width of the dialog.</summary>
    private const string TheWidth = "var(--space-dashboard-chart-dialog)";

    /// <summary>
    /// Each instance gets its own ids, so labels stay tied to their inputs when two dialogs exist.
    /// FieldOf also matches refusals to fields by these ids.
    /// </summary>
    private readonly string _titleId = $"chart-title-{Guid.NewGuid():N}";
    private readonly string _queryId = $"chart-query-{Guid.NewGuid():N}";
    private readonly string _formatId = $"chart-format-{Guid.NewGuid():N}";
    private readonly string _legendId = $"chart-legend-{Guid.NewGuid():N}";

    private string _title = string.Empty;
    private string _query = string.Empty;
    private string _legend = string.Empty;
    private DashboardChartFormatKind _format;

    /// <summary>What was said about what was written last.</summary>
    private DashboardRefusalKind? _checked;

    /// <summary>What the server said last.</summary>
    private DashboardRefusalKind? _refusal;

    /// <summary>True once the field the <see cref="_refusal"/> concerns was written.</summary>
    private bool _writtenSinceTheRefusal;

    /// <summary>True while Test waits for the server to answer.</summary>
    private bool _testing;

    /// <summary>What Test said last, until the query is written again.</summary>
    private Tested? _tested;

    /// <summary>What the Test said.</summary>
    private sealed record Tested(
        HintStatus Status,
        LocalizedString Said,
        int? Series = null);

    /// <summary>The chart to edit, <see langword="null"/> adds a new one.</summary>
    [Parameter]
    public DashboardChartView? Chart { get; set; }

    /// <summary>Locks the form while the server answers.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>What the server said about the draft Save took.</summary>
    [Parameter]
    public DashboardRefusalKind? Refusal { get; set; }

    /// <summary>Runs the query on the server, for the Test.</summary>
    [Parameter]
    public Func<DashboardChartDraft, Task<DashboardChartReadView>>? Test { get; set; }

    /// <summary>The title, the query, the format, the legend, the caller Saves onto.</summary>
    [Parameter]
    public EventCallback<DashboardChartDraft> OnSave { get; set; }

    /// <summary>The dialog closed.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<DashboardChartDialog> Text { get; set; } = null!;

    /// <summary>The presentations there are, in the order the Dropdown keeps them.</summary>
    private IReadOnlyList<DropdownOption> Formats =>
    [
        new()
        {
            // The value is the member name, so ChooseTheFormat can parse it back and
            // _format.ToString() selects the matching option.
            Value = nameof(DashboardChartFormatKind.Number),
            Label = Text["DashboardChartDialog_Format_Number"]
        },

        new()
        {
            Value = nameof(DashboardChartFormatKind.Percent),
            Label = Text["DashboardChartDialog_Format_Percent"]
        },

        new()
        {
            Value = nameof(DashboardChartFormatKind.Cores),
            Label = Text["DashboardChartDialog_Format_Cores"]
        },

        new()
        {
            Value = nameof(DashboardChartFormatKind.Bytes),
            Label = Text["DashboardChartDialog_Format_Bytes"]
        },

        new()
        {
            Value = nameof(DashboardChartFormatKind.PerSecond),
            Label = Text["DashboardChartDialog_Format_PerSecond"]
        }
    ];

    /// <summary>The last check, else what the server said until its field is written again.</summary>
    private DashboardRefusalKind? Refused =>
        _checked ?? (_writtenSinceTheRefusal ? null : _refusal);

    /// <summary>What is wrong with the title, if anything.</summary>
    private LocalizedString? TitleError =>
        Refused is { } refusal && FieldOf(refusal) == _titleId ? TextOf(refusal) : null;

    /// <summary>What is wrong with the query, if anything.</summary>
    private LocalizedString? QueryError =>
        Refused is { } refusal && FieldOf(refusal) == _queryId ? TextOf(refusal) : null;

    /// <summary>What the dialog reads, as a draft to test or save.</summary>
    private DashboardChartDraft Draft =>
        new() { Title = _title, Query = _query, Format = _format, Legend = _legend };

    /// <summary>
    /// This runs once, so a later change to Chart does not refill the fields.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Chart is { } chart)
        {
            _title = chart.Title;
            _query = chart.Query;
            _format = chart.Format;
            _legend = chart.Legend;
        }
    }

    protected override void OnParametersSet()
    {
        // This runs on every parent render, so only a changed Refusal resets the flag. Otherwise
        // typing in the field would be undone by the next unrelated render.
        if (Refusal != _refusal)
        {
            _refusal = Refusal;
            _writtenSinceTheRefusal = false;
        }
    }

    /// <summary>The field a refusal is about, <see langword="null"/> for none of the dialog's.</summary>
    private string? FieldOf(DashboardRefusalKind refusal) =>
        refusal is DashboardRefusalKind.TitleRequired or DashboardRefusalKind.TitleTooLong
            ? _titleId
            : refusal is DashboardRefusalKind.QueryRequired or DashboardRefusalKind.QueryTooLong
                ? _queryId
                : null;

    /// <summary>The words for a refusal, with the limit it hit.</summary>
    private LocalizedString TextOf(DashboardRefusalKind refusal) =>
        refusal switch
        {
            DashboardRefusalKind.TitleRequired => Text["DashboardChartDialog_TitleRequired"],

            DashboardRefusalKind.TitleTooLong =>
                Text["DashboardChartDialog_TitleTooLong", DashboardChecks.MaxTitleLength],

            DashboardRefusalKind.QueryRequired => Text["DashboardChartDialog_QueryRequired"],

            DashboardRefusalKind.QueryTooLong =>
                Text["DashboardChartDialog_QueryTooLong", DashboardChecks.MaxQueryLength],

            DashboardRefusalKind.TooManyCharts => Text["DashboardChartDialog_TooManyCharts", DashboardChecks.MaxCharts],

            _ => Text["DashboardChartDialog_Missing"]
        };

    /// <summary>Writes the title, taking the last word back.</summary>
    private void WriteTheTitle(string text)
    {
        _title = text;

        Written(_titleId);
    }

    /// <summary>Writes the query and drops the last Test with it.</summary>
    private void WriteTheQuery(string text)
    {
        _query = text;
        // A stale result would describe a query that no longer stands.
        _tested = null;

        Written(_queryId);
    }

    /// <summary>What a field written puts over what was said about it.</summary>
    private void Written(string field)
    {
        // Only a check about this same field is cleared. A refusal about the other field stays
        // shown.
        if (_checked is { } refusal && FieldOf(refusal) == field)
        {
            _checked = null;
        }

        if (_refusal is { } challenged && FieldOf(challenged) == field)
        {
            _writtenSinceTheRefusal = true;
        }
    }

    /// <summary>Writes the presentation, holding to the ones there are.</summary>
    private void ChooseTheFormat(string value)
    {
        // Enum.TryParse also accepts numeric strings that no member declares. IsDefined turns
        // those away, so the format only changes to a listed value.
        if (Enum.TryParse(value, out DashboardChartFormatKind format) &&
            Enum.IsDefined(format))
        {
            _format = format;
        }
    }

    /// <summary>Runs the query on the server, for it to show what it gives.</summary>
    /// <remarks>A click while a Test runs is ignored, a query refused by the checks never leaves.</remarks>
    private async Task TestAsync()
    {
        // The button is disabled while testing, but a second click can still arrive before that
        // render lands.
        if (Test is null || _testing)
        {
            return;
        }

        // A query the local checks refuse is never sent to the server. Its refusal shows on the
        // query field instead.
        if (DashboardChecks.QueryRefusal(_query) is { } refusal)
        {
            _checked = refusal;
            _tested = null;

            return;
        }

        _testing = true;
        // Any previous result is dropped so it is not shown while the new query runs.
        _tested = null;

        try
        {
            DashboardChartReadView view = await Test(Draft);
            // Left-out series are counted as well, so the number is the full count and not just
            // the series shown. It is worked out before the branches because the cut message uses
            // it too.
            var series = view.Series.Count + view.LeftOut;

            // The order matters: having no Prometheus, then no answer, then an error each take
            // precedence over the series count. A cut or empty result is reported only when
            // nothing failed.
            if (view is { NoPrometheus: true })
            {
                _tested = new Tested(HintStatus.Info, Text["DashboardChartDialog_TestNoPrometheus"]);
            }
            else if (view.Unanswered)
            {
                _tested = new Tested(HintStatus.Info, Text["DashboardChartDialog_TestUnanswered"]);
            }
            else if (view.Error is { Length: > 0 } text)
            {
                // The server text is not a resource key, so it is marked as not found. The markup
                // then leaves data-message empty instead of showing the text as a key.
                _tested = new Tested(HintStatus.Warning, new LocalizedString(string.Empty, text, true));
            }
            else if (view.Cut)
            {
                _tested = new Tested(HintStatus.Info, Text["DashboardChartDialog_TestCutSeries", series]);
            }
            else
            {
                // Zero series is only Info, not Confirmation. One series has its own wording
                // instead of a plural count.
                _tested = series switch
                {
                    0 => new Tested(HintStatus.Info, Text["DashboardChartDialog_TestSeries", series], series),
                    1 => new Tested(HintStatus.Success, Text["DashboardChartDialog_TestOneSeries"], series),
                    _ => new Tested(HintStatus.Success, Text["DashboardChartDialog_TestSeries", series], series)
                };
            }
        }
        finally
        {
            // This runs in finally so a throwing Test still frees the button. The exception itself
            // still propagates.
            _testing = false;
        }
    }

    /// <summary>Checks the draft and hands it back to <see cref="OnSave"/>.</summary>
    private async Task SaveAsync()
    {
        // The form submit and the Save button both reach here, so the Busy guard covers both.
        if (Busy)
        {
            return;
        }

        // The title is checked first, so only one refusal shows at a time. A refused query appears
        // only after the title passes.
        _checked = DashboardChecks.TitleRefusal(_title) ?? DashboardChecks.QueryRefusal(_query);

        if (_checked is not null)
        {
            return;
        }

        // Clearing this lets the server's next answer count as new in OnParametersSet, even when
        // it repeats the refusal it gave before. Without it, that repeat would stay hidden once
        // its field had been written.
        _refusal = null;
        _writtenSinceTheRefusal = false;

        await OnSave.InvokeAsync(Draft);
    }
}
