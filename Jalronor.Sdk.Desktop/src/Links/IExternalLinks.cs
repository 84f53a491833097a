namespace Jalronor.Sdk.Desktop.Links;

/// <summary>Opens addresses outside the app, in the system's browser.</summary>
public interface IExternalLinks
{
    Task OpenAsync(Uri address, CancellationToken cancellationToken);
}
