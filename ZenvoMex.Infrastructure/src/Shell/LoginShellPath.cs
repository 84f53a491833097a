using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Shell;

/// <summary>
/// The PATH of the user's login shell, applied to this process once: an app started from the
/// desktop does not inherit what the shell's profile adds, so without it the Azure CLI and the
/// kubeconfig's credential plugins are not found.
/// </summary>
public sealed partial class LoginShellPath
{
    /// <summary>How long the login shell is given to say its PATH.</summary>
    internal static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    /// <summary>Marks the PATH in what the shell prints, so a profile's greeting is not taken for it.</summary>
    private const string TheMark = "__PATH__";

    private readonly ILogger<LoginShellPath> _log;
    private readonly Lazy<Task> _applied;

    public LoginShellPath(ILogger<LoginShellPath> log)
    {
        ArgumentNullException.ThrowIfNull(log);

        _log = log;
        _applied = new(() => Task.Run(ApplyAsync), LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// Completes once the login shell's PATH is this process's, or once that has failed; the
    /// shell is asked only the first time. The token stops the waiting, not the asking.
    /// </summary>
    public Task WhenAppliedAsync(CancellationToken cancellationToken) => _applied.Value.WaitAsync(cancellationToken);

    private async Task ApplyAsync()
    {
        // Windows apps inherit the user's PATH; there is no login shell to ask.
        if (OperatingSystem.IsWindows() || Environment.GetEnvironmentVariable("SHELL") is not { Length: > 0 } shell)
        {
            return;
        }

        try
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo(shell)
                {
                    ArgumentList = { "-l", "-c", $"printf '{TheMark}%s{TheMark}' \"$PATH\"" },
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                },
            };
            process.Start();
            process.StandardInput.Close();
            var reading = process.StandardOutput.ReadToEndAsync();
            _ = process.StandardError.ReadToEndAsync();

            using var limit = new CancellationTokenSource(Limit);
            try
            {
                await process.WaitForExitAsync(limit.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                process.Kill(entireProcessTree: true);
                TheShellTookTooLong(_log, shell, Limit);
                return;
            }

            var said = await reading.ConfigureAwait(false);
            var start = said.IndexOf(TheMark, StringComparison.Ordinal);
            var end = start < 0 ? -1 : said.IndexOf(TheMark, start + TheMark.Length, StringComparison.Ordinal);
            if (process.ExitCode != 0 || end < 0)
            {
                TheShellSaidNoPath(_log, shell);
                return;
            }

            var path = said[(start + TheMark.Length)..end].Trim();
            if (path.Length > 0)
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
        catch (Exception failure) when (failure is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            TheShellCouldNotRun(_log, failure, shell);
        }
    }

    [LoggerMessage(1, LogLevel.Warning, "The login shell '{Shell}' could not be started, so the PATH stays as the app was given it.")]
    private static partial void TheShellCouldNotRun(ILogger log, Exception exception, string shell);

    [LoggerMessage(2, LogLevel.Warning, "The login shell '{Shell}' did not answer within {Limit}, so the PATH stays as the app was given it.")]
    private static partial void TheShellTookTooLong(ILogger log, string shell, TimeSpan limit);

    [LoggerMessage(3, LogLevel.Warning, "The login shell '{Shell}' said no PATH, so the PATH stays as the app was given it.")]
    private static partial void TheShellSaidNoPath(ILogger log, string shell);
}
