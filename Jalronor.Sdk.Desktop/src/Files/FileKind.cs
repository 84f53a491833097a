namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A kind of file a dialog offers: its name and its extensions; no extensions is any file.</summary>
public sealed record FileKind(string Name, IReadOnlyList<string> Extensions)
{
    /// <summary>Whether the kind takes any file.</summary>
    public bool IsAny => Extensions.Count == 0 || Extensions.Any(extension => extension is "*" or ".*");

    /// <summary>Whether the file at <paramref name="path"/> is of this kind, by its extension, ignoring case.</summary>
    public bool Covers(string path) =>
        IsAny || Extensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));

    public bool Equals(FileKind? other) =>
        other is not null && Name == other.Name && Extensions.SequenceEqual(other.Extensions);

    public override int GetHashCode() => HashCode.Combine(Name, Extensions.Count);
}
