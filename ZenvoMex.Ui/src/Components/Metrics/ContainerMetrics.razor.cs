namespace ZenvoMex.Ui.Components.Metrics;

using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.Recommendations;
using Microsoft.AspNetCore.Components;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.Extensions.Localization;

/// <summary>
/// Draws one container's CPU and Memory series together with its recommendation.
/// </summary>
public sealed partial class ContainerMetrics : ComponentBase
{
    private ContainerMetricsDrawing? _drawn;
    /// <summary>
    /// Null until OnInitialized runs, which always fills it before ShouldRender is called.
    /// </summary>
    private IReadOnlyList<RecommendationView>? _applicable;

    /// <summary>Counts the renders that actually reach the tree.</summary>
    internal int Renders { get; private set; } = 1;

    [Parameter, EditorRequired]
    public required ContainerMetricsDrawing Drawing { get; set; }

    [Parameter]
    public EventCallback<string> OnSeriesToggle { get; set; }

    [Parameter]
    public EventCallback<string> OnMarkSelect { get; set; }

    /// <summary>
    /// Raised with the recommendations the operator activated.
    /// </summary>
    [Parameter]
    public EventCallback<IReadOnlyList<RecommendationView>> OnApplyRecommendation { get; set; }

    [Inject]
    private IStringLocalizer<WorkloadMetrics> Text { get; set; } = default!;

    /// <summary>
    /// Defaults to empty, so the apply-to-all button stays hidden; it appears only when more than
    /// one recommendation is passed.
    /// </summary>
    [Parameter]
    public IReadOnlyList<RecommendationView> Applicable { get; set; } = Array.Empty<RecommendationView>();

    /// <summary>
    /// Records the first parameter instances so the first ShouldRender call can compare against
    /// them.
    /// </summary>
    protected override void OnInitialized()
    {
        _drawn = Drawing;
        _applicable = Applicable;
    }

    /// <summary>
    /// Re-renders only when the parent passes a different Drawing or Applicable instance; an equal
    /// record or a list that was changed in place stays unchanged on screen, so callers must pass
    /// new instances.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (ReferenceEquals(Drawing, _drawn) && ReferenceEquals(Applicable, _applicable))
        {
            return false;
        }

        _drawn = Drawing;
        _applicable = Applicable;
        // Counted only when ShouldRender returns true; the initial render always happens without
        // this check, so the count starts at 1.
        Renders++;
        return true;
    }
}

public sealed record ContainerMetricsDrawing
{
    /// <summary>
    /// Plays no part in ShouldRender, which compares the whole Drawing by reference.
    /// </summary>
    internal object? Of { get; init; }
    internal IReadOnlyList<ChartMark> Marks { get; init; } = Array.Empty<ChartMark>();
    public required ContainerMetricsView Container { get; init; }
    public required LineChartDrawing Cpu { get; init; }
    public required LineChartDrawing Memory { get; init; }
    public string? Now { get; init; }
    public DrawnMessage? MissingCpu { get; init; }
    public DrawnMessage? MissingMemory { get; init; }
    public RecommendationView? Recommendation { get; init; }
    /// <summary>True where the apply buttons are shown.</summary>
    public bool Applies { get; init; }
}

/// <summary>
/// A message the operator reads instead of a chart. <see cref="Key"/> keeps the localizer
/// key beside its drawn text.
/// </summary>
public sealed record DrawnMessage(string Key, string Text);
