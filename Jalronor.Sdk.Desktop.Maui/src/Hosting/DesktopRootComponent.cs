namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Designates the root Blazor component a desktop application hosts.
/// </summary>
internal sealed record DesktopRootComponent
{
    /// <summary>
    /// Gets the type of the root component.
    /// </summary>
    public required Type Type { get; init; }
}
