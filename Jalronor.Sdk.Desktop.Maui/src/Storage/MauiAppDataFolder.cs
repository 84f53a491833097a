using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Storage;

/// <inheritdoc />
public sealed class MauiAppDataFolder : IAppDataFolder
{

    public MauiAppDataFolder()
    {
        // CreateDirectory also succeeds when the folder already exists, so every launch resolves
        // the same absolute path.
        Path = Directory.CreateDirectory(OfTheApp()).FullName;
    }

    // MAUI's AppDataDirectory already owns the OS's user-data home; the folder
    // of the app is its package name beneath it.
    // https://learn.microsoft.com/dotnet/maui/platform-integration/storage/file-system-helpers#app-data-folder-location

    /// <inheritdoc />
    public string Path { get; }

    private static string OfTheApp()
    {
        // The app's folder is its package name under MAUI's app data directory.
        return ApplicationSupportFolder.Of(FileSystem.Current.AppDataDirectory, AppInfo.Current.PackageName);
    }

}
