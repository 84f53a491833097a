namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>
/// One header tab. <c>Label</c> is a localisation key; <c>Title</c> is a plain hover tooltip.
/// </summary>
public sealed record HeaderTabItem
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>
    /// Not required, so it stays null when an initializer omits it.
    /// </summary>
    public string? Title { get; init; }
    public string? Controls { get; init; }
    public bool Invalid { get; init; }
}
