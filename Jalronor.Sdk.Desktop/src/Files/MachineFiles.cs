namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The machine's files through <see cref="System.IO"/>.</summary>
public sealed class MachineFiles : IMachineFiles
{
    public Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken) =>
        Guarded(path, cancellationToken, () => Task.FromResult(new MachineFileInfo { Length = new FileInfo(path).Length }));

    public Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken) =>
        Guarded(path, cancellationToken, () => File.ReadAllBytesAsync(path, cancellationToken));

    public Task<MachineFileReading<string>> ReadTextAsync(string path, CancellationToken cancellationToken) =>
        Guarded(path, cancellationToken, () => File.ReadAllTextAsync(path, cancellationToken));

    static async Task<MachineFileReading<T>> Guarded<T>(string path, CancellationToken cancellationToken, Func<Task<T>> read)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        cancellationToken.ThrowIfCancellationRequested();
        if (Directory.Exists(path))
            return MachineFileReading<T>.Refused(MachineFileRefusal.NotADirectory);
        if (!File.Exists(path))
            return MachineFileReading<T>.Refused(MachineFileRefusal.Missing);
        try
        {
            return MachineFileReading<T>.Read(await read().ConfigureAwait(false));
        }
        catch (UnauthorizedAccessException)
        {
            return MachineFileReading<T>.Refused(MachineFileRefusal.Denied);
        }
        catch (FileNotFoundException)
        {
            return MachineFileReading<T>.Refused(MachineFileRefusal.Missing);
        }
        catch (IOException)
        {
            return MachineFileReading<T>.Refused(MachineFileRefusal.Unreadable);
        }
    }
}
