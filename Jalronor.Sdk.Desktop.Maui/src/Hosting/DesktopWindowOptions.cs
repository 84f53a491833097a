using Microsoft.Maui.Graphics;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Designates the look of the desktop window.
/// </summary>
public sealed record DesktopWindowOptions
{
    /// <summary>
    /// The initial size of a fresh desktop window.
    /// </summary>
    public static readonly Size DefaultOpening = new(1280, 800);

    /// <summary>
    /// The smallest a desktop window can be resized to.
    /// </summary>
    public static readonly Size DefaultSmallest = new(1024, 640);

    /// <summary>
    /// Initializes a new instance of the <see cref="DesktopWindowOptions"/> class.
    /// </summary>
    public DesktopWindowOptions()
    {
        // Set here rather than on the properties so an initializer can still replace either. The
        // defaults keep Opening (1280×800) larger than Smallest (1024×640).
        Opening = DefaultOpening;
        Smallest = DefaultSmallest;
    }

    /// <summary>
    /// Gets the window title.
    /// </summary>
    public required Func<IServiceProvider, string> Title { get; init; }

    /// <summary>
    /// Gets the initial size of a fresh window.
    /// </summary>
    public Size Opening { get; init; }

    /// <summary>
    /// Gets the smallest size a window can be resized to.
    /// </summary>
    public Size Smallest { get; init; }

    /// <summary>
    /// Gets the path of the product's logo among the web assets, if it has one.
    /// </summary>
    public string? Logo { get; init; }
}
