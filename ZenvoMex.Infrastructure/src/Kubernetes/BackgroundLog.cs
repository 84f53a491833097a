using System;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>Names and ids for what the background work of the cluster logs — the message and the event id are what an operator filters a collector on, so they live in one place and stay still.</summary>
internal static partial class BackgroundLog
{
    /// <summary>
    /// Logged at Error with the failure attached, so the stack of whatever stopped the following
    /// reaches the collector along with the kind and the cluster context.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Following the {Kind} of the cluster of '{Context}' stopped on a failure, and whoever reads them lists them from the cluster until it is opened again.")]
    public static partial void FollowingFailed(ILogger log, string kind, string context, Exception failure);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Hanging up the terminal of '{Terminal}' and letting go of its connection failed.")]
    public static partial void LettingGoFailed(ILogger log, string terminal, Exception failure);

    /// <summary>
    /// Logged as a Warning and not an Error: the hang-up itself completed, and only the shell's own
    /// end is uncertain.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "The shell of the terminal of '{Terminal}' did not end within {Waited} of being hung up, so its connection was aborted and the shell may still run in the container.")]
    public static partial void ShellMayBeLeftRunning(ILogger log, string terminal, TimeSpan waited);
}
