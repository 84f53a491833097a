namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>Where one app's own folder is under the platform's folder for app data.</summary>
public static class ApplicationSupportFolder
{
    /// <summary>
    /// <paramref name="appDataDirectory"/> itself when it already is the app's own folder (it ends
    /// with <paramref name="packageName"/>), otherwise the folder named after the package in it.
    /// </summary>
    public static string Of(string appDataDirectory, string packageName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(appDataDirectory);
        ArgumentException.ThrowIfNullOrWhiteSpace(packageName);
        var trimmed = Path.TrimEndingDirectorySeparator(appDataDirectory);
        return string.Equals(Path.GetFileName(trimmed), packageName, StringComparison.OrdinalIgnoreCase)
            ? trimmed
            : Path.Combine(trimmed, packageName);
    }
}
