using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Analysis;

/// <summary>One stored suppression, projected for the ignore list.</summary>
[DesktopData]
public sealed partial record FindingSuppressionView
{
    public required string Rule { get; init; }

    /// <summary>
    /// Kind, Namespace and Name may each be null. Rule and At are always set.
    /// </summary>
    public string? Kind { get; init; }
    public string? Namespace { get; init; }
    public string? Name { get; init; }
    public required DateTimeOffset At { get; init; }
}
