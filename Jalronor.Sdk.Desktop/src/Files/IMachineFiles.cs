namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The machine's files, read with a refusal in place of an exception.</summary>
public interface IMachineFiles
{
    Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken);

    Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken);

    Task<MachineFileReading<string>> ReadTextAsync(string path, CancellationToken cancellationToken);
}

/// <summary>What reading a file gave: its content, or why it was refused.</summary>
public sealed record MachineFileReading<T>
{
    public T? Content { get; init; }

    public MachineFileRefusal? Refusal { get; init; }

    public static MachineFileReading<T> Read(T content) => new() { Content = content };

    public static MachineFileReading<T> Refused(MachineFileRefusal refusal) => new() { Refusal = refusal };
}

/// <summary>What is known of a file without reading it.</summary>
public sealed record MachineFileInfo
{
    /// <summary>Its size in bytes.</summary>
    public long Length { get; init; }
}

/// <summary>Why a file was not read.</summary>
public enum MachineFileRefusal
{
    /// <summary>There is nothing at the path.</summary>
    Missing,

    /// <summary>The system refused access to it.</summary>
    Denied,

    /// <summary>The path names a folder, not a file.</summary>
    NotADirectory,

    /// <summary>It could not be read.</summary>
    Unreadable,
}
