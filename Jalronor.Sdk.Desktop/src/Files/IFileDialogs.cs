namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The system's dialogs to pick a file to open and a place to save one.</summary>
public interface IFileDialogs
{
    /// <summary>The path of the file the user picked among <paramref name="kinds"/> (none: any file), or null when the user cancelled.</summary>
    Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken);

    /// <summary>Writes a file through <paramref name="write"/> where the user says; its path, or null when the user cancelled.</summary>
    Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken);
}
