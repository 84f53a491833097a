namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The app's end: quitting, asking to close, and the guards that may keep it open until their
/// work is done.
/// </summary>
public interface IDesktopLifetime
{
    /// <summary>Asks the guards and ends the app when they all allow it, without waiting.</summary>
    void Quit();

    /// <summary>Asks the guards; ends the app and answers true when they all allow it.</summary>
    Task<bool> RequestCloseAsync(CancellationToken cancellationToken);

    /// <summary>Adds a guard that answers whether the app may close now; disposing it removes it.</summary>
    IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose);
}
