namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The app's delegate subclass.
/// </summary>
public abstract class DesktopApplicationDelegate : MauiUIApplicationDelegate
{

    /// <summary>
    /// Only subclasses can construct this; the app supplies the concrete delegate.
    /// </summary>
    protected DesktopApplicationDelegate()
    {
    }

}
