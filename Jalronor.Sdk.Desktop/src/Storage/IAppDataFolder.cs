namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The folder the app keeps its own files in.</summary>
public interface IAppDataFolder
{
    /// <summary>The folder's full path; it exists.</summary>
    string Path { get; }
}
