using System.Collections.Concurrent;
using System.Diagnostics;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Clusters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ZenvoMex.Infrastructure.Shell;

/// <summary>
/// Finds the Azure CLI, <c>az</c>, on the PATH, asks it whether it still holds the sign-in a cluster needs,
/// and signs in with it.
/// </summary>
public sealed partial class AzureCli : IAzureCli
{
    /// <summary>How long the Azure CLI is given to answer before the check gives up.</summary>
    public static readonly TimeSpan CheckLimit = TimeSpan.FromSeconds(15);

    /// <summary>How long an ended Azure CLI is given to actually finish before the check stops waiting.</summary>
    internal static readonly TimeSpan StopLimit = TimeSpan.FromSeconds(10);

    private const string ThePath = "PATH";

    private readonly Func<string, string?> _variable;
    private readonly LoginShellPath _path;
    private readonly TimeProvider _time;
    private readonly ILogger<AzureCli> _log;

    /// <summary>Wires the check to the real PATH and to the milestone that settles it for the login shell's one.</summary>
    /// <param name="path">The environment variables the login shell exported.</param>
    /// <param name="log">Logs the reason when the answer could not be asked for.</param>
    public AzureCli(LoginShellPath path, ILogger<AzureCli> log)
        : this(Environment.GetEnvironmentVariable, path, TimeProvider.System, log)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(log);
    }

    /// <summary>Ends the Azure CLI, including the children it spawned.</summary>
    internal Action<Process> Kill { get; init; } = process => process.Kill(entireProcessTree: true);

    internal AzureCli(Func<string, string?> variable, LoginShellPath path, TimeProvider time, ILogger<AzureCli> log)
    {
        ArgumentNullException.ThrowIfNull(variable);
        ArgumentNullException.ThrowIfNull(time);

        _variable = variable;
        _path = path;
        _time = time;
        // A null logger is accepted here and replaced by one that logs nothing; only the public
        // constructor rejects it.
        _log = log ?? NullLogger<AzureCli>.Instance;
    }

    /// <inheritdoc />
    public async Task<bool> NeedsSignInAsync(AzureCliSignIn signIn, CancellationToken cancellationToken)
    {
        string? az = await LocatedAsync(cancellationToken);
        if (az is null)
        {
            // Without az no sign-in can be asked for, so the check answers false rather than
            // asking the user to sign in.
            return false;
        }

        using CancellationTokenSource timed = new(CheckLimit);
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timed.Token);

        CancellationToken token = linked.Token;
        string[] scope = ScopeOf(signIn);

        // Both output streams are read all along (below), so a filled pipe cannot stall the exit.
        using Process process = ProcessOf(az, ["account", "get-access-token", .. scope, "--output", "json"]);

        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            TheAzureCliCouldNotRun(_log, exception, az);
            return false;
        }

        Task<string> answer = process.StandardOutput.ReadToEndAsync(token);
        Task<string> errors = process.StandardError.ReadToEndAsync(token);

        try
        {
            // Two limits guard the wait: the linked token fires after CheckLimit on the system
            // clock, and WaitAsync throws TimeoutException after CheckLimit on the injected
            // TimeProvider, so a test clock can end the wait too.
            await process.WaitForExitAsync(token).WaitAsync(CheckLimit, _time);
            await Task.WhenAll(answer, errors);
        }
        catch (Exception exception) when ((exception is TimeoutException or OperationCanceledException) && !cancellationToken.IsCancellationRequested)
        {
            await StopAsync(process, az);
            TheAzureCliTookTooLong(_log, az, CheckLimit);
            return false;
        }

        // Not signed in at all, or no account for the tenant: a sign-in is asked for, and the exit alone
        // decides it.
        return process.ExitCode != 0;
    }

    /// <inheritdoc />
    public async Task<AzureCliLogin> SignInAsync(AzureCliSignIn signIn, CancellationToken cancellationToken)
    {
        // The PATH wait cannot be cancelled here, so a sign-in always waits for the login shell's
        // PATH before it looks for az.
        string? az = await LocatedAsync(CancellationToken.None);
        if (az is null)
        {
            return AzureCliLogin.NotSignedIn("No folder of the PATH holds the Azure CLI (az).");
        }

        string[] scope = ScopeOf(signIn);

        using Process process = ProcessOf(az, ["login", .. scope, "--output", "none"]);

        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            TheAzureCliCouldNotRun(_log, exception, az);
            return AzureCliLogin.NotSignedIn(exception.Message);
        }

        // Both streams are drained while it runs, so a filled pipe cannot stall it.
        Task<string> output = process.StandardOutput.ReadToEndAsync(CancellationToken.None);
        Task<string> errors = process.StandardError.ReadToEndAsync(CancellationToken.None);

        try
        {
            // Only the caller's token ends this wait; no limit applies, since the sign-in waits on
            // the user.
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // The process is ended before the cancellation is answered, so no sign-in is left
            // running once the caller has given up.
            await StopAsync(process, az);
            return AzureCliLogin.Cancelled;
        }

        // Both drains are awaited after the exit so their tasks do not outlive the disposed
        // process; what az wrote on its error stream is why a failed sign-in failed.
        await output;
        string said = await errors;

        return process.ExitCode == 0 ? AzureCliLogin.SignedIn : AzureCliLogin.NotSignedIn(said);
    }

    /// <summary>
    /// The tenant is passed only when one is set, so the Azure CLI otherwise falls back to its own
    /// default tenant.
    /// </summary>
    private static string[] ScopeOf(AzureCliSignIn signIn) => signIn.TenantId is null
        ? ["--scope", signIn.Scope]
        : ["--scope", signIn.Scope, "--tenant", signIn.TenantId];

    private static Process ProcessOf(string az, IEnumerable<string> arguments)
    {
        ProcessStartInfo start = new(az)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        foreach (string argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        return new Process { StartInfo = start };
    }

    /// <summary>Ends the Azure CLI and waits, at most <see cref="StopLimit"/>, for it to exit.</summary>
    private async Task StopAsync(Process process, string az)
    {
        try
        {
            // InvalidOperationException is what Kill throws when the process has already exited.
            Kill(process);
        }
        catch (InvalidOperationException)
        {
            // Already gone on its own.
        }

        try
        {
            // The wait ignores any token, so the cleanup still runs after the caller has
            // cancelled; StopLimit bounds it instead.
            await process.WaitForExitAsync(CancellationToken.None).WaitAsync(StopLimit, _time);
        }
        catch (TimeoutException)
        {
            TheAzureCliDidNotEnd(_log, az, StopLimit);
        }
    }

    /// <summary>The first file in the folders of the PATH that is the Azure CLI — or <c>null</c> when there is none.</summary>
    private async Task<string?> LocatedAsync(CancellationToken cancellationToken)
    {
        // The login shell's PATH may still be applied to the process, so the search waits for it
        // first; without a LoginShellPath the current PATH is used as is.
        if (_path is not null)
        {
            await _path.WhenAppliedAsync(cancellationToken);
        }

        // On Windows the Azure CLI usually ships as az.cmd, so the batch forms are tried alongside
        // az.exe, in this order, within each folder.
        string[] names = OperatingSystem.IsWindows()
            ? ["az.cmd", "az.exe", "az.bat"]
            : ["az"];

        // Folders are searched in PATH order and names in the order above; a missing PATH counts
        // as empty, and empty entries are skipped.
        string? located = (_variable(ThePath) ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .SelectMany(folder => names.Select(name => Path.Combine(folder, name)))
            .FirstOrDefault(File.Exists);

        if (located is null)
        {
            TheAzureCliIsMissing(_log);
        }

        return located;
    }

    [LoggerMessage(1, LogLevel.Warning, "No folder of the PATH holds az, so the Azure CLI is not asked.")]
    private static partial void TheAzureCliIsMissing(ILogger log);

    [LoggerMessage(2, LogLevel.Warning, "The Azure CLI '{Az}' could not be started.")]
    private static partial void TheAzureCliCouldNotRun(ILogger log, Exception exception, string az);

    [LoggerMessage(3, LogLevel.Warning, "The Azure CLI '{Az}' did not answer within {Limit}, so no sign-in is asked for.")]
    private static partial void TheAzureCliTookTooLong(ILogger log, string az, TimeSpan limit);

    [LoggerMessage(4, LogLevel.Warning, "The Azure CLI '{Az}' was ended but did not exit within {Limit}, so it is no longer waited for.")]
    private static partial void TheAzureCliDidNotEnd(ILogger log, string az, TimeSpan limit);
}
