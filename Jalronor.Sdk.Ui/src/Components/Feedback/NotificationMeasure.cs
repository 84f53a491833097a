namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>
/// Result of measuring a card's content block against its clip dimensions.
/// </summary>
internal sealed record NotificationMeasure
{
    /// <summary>
    /// Amount to shrink the content block so it fits.
    /// </summary>
    public required int Fit { get; init; }

    /// <summary>
    /// <see langword="true"/> when content exceeds the clip.
    /// </summary>
    public required bool Overflows { get; init; }
}
