// Stand-in for CommunityToolkit.Maui: UseMauiCommunityToolkit and the file saver, which asks where to save
// through zenity and copies the stream there.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged and registers nothing, while the toolkit's own method sets
        /// up its services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Storage
{
    using Microsoft.Maui.Storage;

    public sealed class FileSaveException(string message) : Exception(message);

    public sealed record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null && FilePath is not null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public static class FileSaver
    {
        public static IFileSaver Default { get; } = new ZenitySaver();

        sealed class ZenitySaver : IFileSaver
        {
            public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
            {
                var path = await Zenity.AskAsync(["--file-selection", "--save", "--confirm-overwrite", "--filename=" + fileName]);
                if (path is null) return new FileSaverResult(null, new FileSaveException("The save was cancelled."));
                await using var file = File.Create(path);
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
        }
    }
}
