namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Checks on the name of a file, as opposed to a path.</summary>
public static class FileName
{
    /// <summary>Throws when <paramref name="name"/> is blank, names a folder, or holds a character no file name may.</summary>
    public static void ThrowIfNotAFileName(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        if (name is "." or ".."
            || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || name.Contains('/') || name.Contains('\\'))
            throw new ArgumentException($"'{name}' is not the name of a file.", nameof(name));
    }
}
