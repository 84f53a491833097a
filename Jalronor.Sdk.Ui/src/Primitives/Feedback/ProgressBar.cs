using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>A bar filled as far as work has come, or running without end while how far is not known.</summary>
public sealed class ProgressBar : ComponentBase
{
    /// <summary>How far the work has come, out of <see cref="Maximum"/>; null while it is not known.</summary>
    [Parameter]
    public double? Value { get; set; }

    [Parameter]
    public double Maximum { get; set; } = 100;

    /// <summary>What the bar measures: its accessible name, and a line above it where <see cref="ShowsLabel"/> holds.</summary>
    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public bool ShowsLabel { get; set; } = true;

    /// <summary>The value as words, such as "120 %", written after the bar and read out instead of the number.</summary>
    [Parameter]
    public string? ValueText { get; set; }

    /// <summary>What the filled part stands against, written under the bar.</summary>
    [Parameter]
    public string? IndicatedLabel { get; set; }

    [Parameter]
    public ProgressStatus Status { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>The part filled, in percent of the track; a value past the maximum fills it.</summary>
    private string? Fill => Value is { } value && Maximum > 0
        ? string.Create(CultureInfo.InvariantCulture, $"width: {Math.Clamp(value / Maximum * 100, 0, 100):0.##}%")
        : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "class", string.Join(' ', new[]
        {
            "progress-bar",
            AdditionalAttributes?.GetValueOrDefault("class") as string,
            Value is null ? "progress-bar-indeterminate" : null,
            Status == ProgressStatus.Critical ? "progress-bar-critical" : null,
        }.OfType<string>()));
        builder.AddAttribute(3, "role", "progressbar");
        builder.AddAttribute(4, "aria-label", Label ?? IndicatedLabel);
        builder.AddAttribute(5, "aria-valuemin", "0");
        builder.AddAttribute(6, "aria-valuemax", Maximum.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(7, "aria-valuenow", Value?.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(8, "aria-valuetext", ValueText);

        if (ShowsLabel && Label is not null)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "progress-bar-label");
            builder.AddContent(11, Label);
            builder.CloseElement();
        }

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "progress-bar-track");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "progress-bar-fill");
        builder.AddAttribute(16, "style", Fill);
        builder.CloseElement();
        builder.CloseElement();

        if (ValueText is not null)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "progress-bar-value");
            builder.AddAttribute(19, "aria-hidden", "true");
            builder.AddContent(20, ValueText);
            builder.CloseElement();
        }

        if (IndicatedLabel is not null)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "progress-bar-indicated");
            builder.AddContent(23, IndicatedLabel);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
