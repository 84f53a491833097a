using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Dashboards;

/// <summary>One query-backed panel's chart: the line chart, or the reason it has none: still being read, no Prometheus to
/// read, an answer with nothing in it, or an error.</summary>
public sealed class DashboardChartPlot : ComponentBase
{
    /// <summary>What this component draws; a different drawing redraws it.</summary>
    [Parameter, EditorRequired]
    public required DashboardChartDrawing Drawing { get; set; }

    /// <summary>The chart's label.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>A legend key was toggled; what that does is up to the board.</summary>
    [Parameter]
    public EventCallback<string> OnSeriesToggle { get; set; }

    [Inject]
    private IStringLocalizer<DashboardBoard> Text { get; set; } = default!;

    private DashboardChartDrawing? _drawn;
    private string? _label;

    /// <summary>How many times this redrew: counted, not displayed.</summary>
    internal int Renders {
        get;
        private set;
    } = 1;

    private LocalizedString EmptyText => Drawing.Empty switch
    {
        DashboardChartEmptyKind.NotRead => Text["DashboardBoard_NotRead"],
        DashboardChartEmptyKind.NoPrometheus => Text["DashboardBoard_NoPrometheusToQuery"],
        _ => Text["DashboardBoard_NoSeries"],
    };

    protected override void OnInitialized()
    {
        (_drawn, _label) = (Drawing, Label);
    }

    protected override bool ShouldRender()
    {
        // Redraws only for a different drawing instance or label; a mutated drawing held in the
        // same reference would not redraw, which records make unlikely since their properties are
        // init-only.
        if (ReferenceEquals(Drawing, _drawn) && string.Equals(Label, _label, StringComparison.Ordinal))
        {
            return false;
        }

        (_drawn, _label) = (Drawing, Label);
        // Counts redraws past the first, which is why Renders starts at 1.
        Renders++;
        return true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An error wins over everything else: no chart, no cut notice, even if series were read.
        if (Drawing.Error is { } error)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dashboard-board-chart-error");
            builder.OpenComponent<Hint>(2);
            builder.AddComponentParameter(3, "Status", HintStatus.Error);
            builder.AddComponentParameter(4, "Text", error);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Unanswered is checked after the error, so an errored query shows only its error.
        if (Drawing.Unanswered)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "dashboard-board-chart-error");
            builder.AddAttribute(7, "data-message", "DashboardBoard_Unanswered");
            builder.OpenComponent<Hint>(8);
            builder.AddComponentParameter(9, "Status", HintStatus.Warning);
            builder.AddComponentParameter(10, "Text", Text["DashboardBoard_Unanswered"].Value);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Read once here so the Empty fragment captures fixed text rather than looking Drawing up
        // again when it runs later.
        var empty = EmptyText;

        builder.OpenComponent<LineChart>(11);
        builder.AddComponentParameter(12, "Drawing", Drawing.Chart);
        builder.AddComponentParameter(13, "Label", Label);
        builder.AddComponentParameter(14, "OnSeriesToggle", EventCallback.Factory.Create<string>(this, OnSeriesToggle));
        // Shown only when the line chart has nothing to plot; its message key rides in
        // data-message.
        builder.AddAttribute(15, "Empty", (RenderFragment)(content =>
        {
            content.OpenComponent<Hint>(16);
            content.AddComponentParameter(17, "data-message", empty.Name);
            content.AddComponentParameter(18, "Text", empty.Value);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        // A cut result reports the full total and what is visible, for example 8 drawn plus 4 left
        // out with 6 not hidden gives "12, 6 shown"; the plain left-out notice is then skipped.
        if (Drawing.Cut)
        {
            // Total series Prometheus returned: those handed to the chart plus those the limit
            // left out.
            var cut = Drawing.Drawn + Drawing.LeftOut;

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "dashboard-board-chart-cut");
            builder.AddAttribute(21, "data-cut", cut);
            builder.AddAttribute(22, "data-shown", Drawing.Shown);
            builder.OpenComponent<Hint>(23);
            builder.AddComponentParameter(24, "Status", HintStatus.Warning);
            builder.AddComponentParameter(25, "Text", Text["DashboardBoard_Cut", cut, Drawing.Shown].Value);
            builder.AddComponentParameter(26, "Lines", 2);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (Drawing.LeftOut > 0)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "dashboard-board-chart-cut");
            builder.AddAttribute(29, "data-left-out", Drawing.LeftOut);
            builder.OpenComponent<Hint>(30);
            builder.AddComponentParameter(31, "Status", HintStatus.Warning);
            builder.AddComponentParameter(32, "Text", Text["DashboardBoard_LeftOut", Drawing.LeftOut].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
