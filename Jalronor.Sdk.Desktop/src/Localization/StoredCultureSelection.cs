using System.Globalization;
using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>Puts the culture the desktop settings name in force, or the system's when they name none.</summary>
public sealed class StoredCultureSelection
{
    /// <summary>The cultures the process started with: the system's.</summary>
    static readonly (CultureInfo Culture, CultureInfo UiCulture) TheSystem = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);

    readonly DesktopSettingsFile _file;
    readonly ILogger<StoredCultureSelection> _log;

    internal StoredCultureSelection(DesktopSettingsFile file, ILogger<StoredCultureSelection> log)
    {
        _file = file;
        _log = log;
    }

    /// <summary>Reads the culture from the settings file and puts it in force for this thread and every new one.</summary>
    public async Task ReadAsync(CancellationToken cancellationToken)
    {
        var settings = await _file.ReadAsync(DesktopSettingsState.Key, DesktopJsonContext.Default.DesktopSettings, cancellationToken)
            .ConfigureAwait(false);
        var (culture, uiCulture) = TheSystem;
        if (settings?.Culture is { Length: > 0 } name)
        {
            try
            {
                culture = uiCulture = CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException failure)
            {
                _log.LogWarning(failure, "The culture {Culture} is unknown, so the system's stands.", name);
            }
        }
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = uiCulture;
    }
}
