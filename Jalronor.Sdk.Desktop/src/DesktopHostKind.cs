namespace Jalronor.Sdk.Desktop;

/// <summary>
/// Which host runs the desktop's screens. Screens hide what a host cannot do, such as picking
/// local files in a demo.
/// </summary>
public enum DesktopHostKind
{
    /// <summary>The installed desktop app.</summary>
    Maui,

    /// <summary>A demo of the desktop app with sample data.</summary>
    Demo,

    /// <summary>The demo served to a web page.</summary>
    WebDemo,

    /// <summary>The screens served to a browser.</summary>
    Browser,
}
