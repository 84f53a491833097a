namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Work done once when the app starts, before it is used.</summary>
public interface IDesktopStartupWork
{
    Task RunAsync(CancellationToken cancellationToken);
}
