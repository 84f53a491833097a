// Stand-in for the MAUI Essentials members Jalronor.Sdk.Desktop.Maui calls (AppInfo, MainThread, Launcher, FileSystem, SecureStorage,
// FilePicker), doing their work on Linux: folders under the user's data and cache directories, secrets in a file
// only the user can read, dialogs through zenity, links through xdg-open.
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace Microsoft.Maui.ApplicationModel
{
    public interface IAppInfo
    {
        Version Version { get; }

        string PackageName { get; }
    }

    public static class AppInfo
    {
        public static IAppInfo Current { get; } = new EntryAssemblyInfo();

        sealed class EntryAssemblyInfo : IAppInfo
        {
            static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

            public Version Version => Entry.GetName().Version ?? new Version(1, 0, 0);

            public string PackageName =>
                Entry.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(it => it.Key == "ApplicationId")?.Value
                ?? Entry.GetName().Name!.ToLowerInvariant();
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// Queues the action on the thread pool, since there is no main thread here; unlike MAUI,
        /// it can run alongside other dispatched work.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => ThreadPool.QueueUserWorkItem(_ => action());

        /// <summary>
        /// Task.Run runs the work on the pool as well, not on the UI thread MAUI would use.
        /// </summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> work) => Task.Run(work);
    }

    public interface ILauncher
    {
        Task<bool> OpenAsync(Uri uri);
    }

    public static class Launcher
    {
        public static ILauncher Default { get; } = new DesktopOpener();

        sealed class DesktopOpener : ILauncher
        {
            /// <summary>
            /// Success here means xdg-open exited with code 0. When xdg-open can't be started, the
            /// result is false rather than an exception.
            /// </summary>
            public async Task<bool> OpenAsync(Uri uri)
            {
                try
                {
                    using var opener = Process.Start(new ProcessStartInfo("xdg-open", uri.AbsoluteUri) { UseShellExecute = false });
                    if (opener is null) return false;
                    await opener.WaitForExitAsync();
                    return opener.ExitCode == 0;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return false;
                }
            }
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public sealed record DevicePlatform(string Name)
    {
        public static DevicePlatform WinUI { get; } = new(nameof(WinUI));

        public static DevicePlatform MacCatalyst { get; } = new(nameof(MacCatalyst));

        public static DevicePlatform Linux { get; } = new(nameof(Linux));
    }
}

namespace Microsoft.Maui.Storage
{
    using Microsoft.Maui.ApplicationModel;
    using Microsoft.Maui.Devices;

    public interface IFileSystem
    {
        string AppDataDirectory { get; }

        string CacheDirectory { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new UserFolders();

        sealed class UserFolders : IFileSystem
        {
            static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            /// <summary>
            /// Gives the shared data folder itself, where MAUI gives a folder of the app's own.
            /// SecureStorage here adds the package name to it.
            /// </summary>
            public string AppDataDirectory =>
                Environment.GetEnvironmentVariable("XDG_DATA_HOME") is { Length: > 0 } data ? data : Path.Combine(Home, ".local", "share");

            public string CacheDirectory => Directory.CreateDirectory(Path.Combine(
                Environment.GetEnvironmentVariable("XDG_CACHE_HOME") is { Length: > 0 } cache ? cache : Path.Combine(Home, ".cache"),
                AppInfo.Current.PackageName)).FullName;
        }
    }

    public interface ISecureStorage
    {
        Task<string?> GetAsync(string key);

        Task SetAsync(string key, string value);

        bool Remove(string key);
    }

    public static class SecureStorage
    {
        public static ISecureStorage Default { get; } = new UserOnlyFile();

        /// <summary>Secrets in one JSON file of the app's data folder that only the user may read or write.</summary>
        sealed class UserOnlyFile : ISecureStorage
        {
            readonly Lock gate = new();

            static string FilePath => Path.Combine(
                Directory.CreateDirectory(Path.Combine(FileSystem.Current.AppDataDirectory, AppInfo.Current.PackageName)).FullName,
                "secrets.json");

            public Task<string?> GetAsync(string key)
            {
                lock (gate) return Task.FromResult(Read().GetValueOrDefault(key));
            }

            public Task SetAsync(string key, string value)
            {
                lock (gate)
                {
                    var secrets = Read();
                    secrets[key] = value;
                    Write(secrets);
                }

                return Task.CompletedTask;
            }

            public bool Remove(string key)
            {
                lock (gate)
                {
                    var secrets = Read();
                    if (!secrets.Remove(key)) return false;
                    Write(secrets);
                    return true;
                }
            }

            static Dictionary<string, string> Read() =>
                File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? [] : [];

            static void Write(Dictionary<string, string> secrets)
            {
                var options = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write };
                if (!OperatingSystem.IsWindows()) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                using var file = new FileStream(FilePath, options);
                JsonSerializer.Serialize(file, secrets);
            }
        }
    }

    public sealed class FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> types)
    {
        /// <summary>
        /// Only the WinUI list is read, whatever the platform, while MAUI takes the current
        /// platform's entry. A type given only for Linux or MacCatalyst therefore gives no filter
        /// here.
        /// </summary>
        public IEnumerable<string> Value => types.TryGetValue(DevicePlatform.WinUI, out var extensions) ? extensions : [];
    }

    public sealed class PickOptions
    {
        public string? PickerTitle { get; set; }

        public FilePickerFileType? FileTypes { get; set; }
    }

    public sealed class FileResult(string fullPath)
    {
        public string FullPath { get; } = fullPath;
    }

    public interface IFilePicker
    {
        Task<FileResult?> PickAsync(PickOptions? options = null);
    }

    public static class FilePicker
    {
        public static IFilePicker Default { get; } = new ZenityPicker();

        sealed class ZenityPicker : IFilePicker
        {
            public async Task<FileResult?> PickAsync(PickOptions? options = null)
            {
                List<string> arguments = ["--file-selection"];
                if (options?.PickerTitle is { } title) arguments.Add("--title=" + title);
                if (options?.FileTypes?.Value.ToArray() is { Length: > 0 } extensions)
                {
                    arguments.Add("--file-filter=" + string.Join(' ', extensions.Select(extension => "*" + extension)));
                }

                return await Zenity.AskAsync(arguments) is { } path ? new FileResult(path) : null;
            }
        }
    }

    /// <summary>Debian's zenity asks the person at this machine; no answer (or no zenity) is a cancelled dialog.</summary>
    internal static class Zenity
    {
        public static async Task<string?> AskAsync(IEnumerable<string> arguments)
        {
            var start = new ProcessStartInfo("zenity") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var argument in arguments) start.ArgumentList.Add(argument);
            try
            {
                using var zenity = Process.Start(start);
                if (zenity is null) return null;
                var answer = (await zenity.StandardOutput.ReadToEndAsync()).Trim();
                await zenity.WaitForExitAsync();
                return zenity.ExitCode == 0 && answer.Length > 0 ? answer : null;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }
    }
}
