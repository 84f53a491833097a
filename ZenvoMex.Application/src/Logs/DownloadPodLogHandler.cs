/*
 * Saves one pod container's log to a file the user picks. The dialog's save callback reads the log
 * through the gateway and copies it into the file. When the reading carries no log, the callback
 * stores the refusal and throws a private exception, which becomes a refusal result. I/O, HTTP and
 * access errors become a Rejected refusal rather than escaping.
 */
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Logs;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;

namespace ZenvoMex.Application.Logs;

internal sealed class DownloadPodLogHandler(IClusterGateway gateway, IFileDialogs files, TimeProvider time) : ICommandHandler<DownloadPodLog, PodLogDownload> {
    public async Task<PodLogDownload> HandleAsync(DownloadPodLog command, CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(command);

        // Invariant formatting keeps the local-time stamp in the suggested name the same under any
        // culture.
        var suggested = FormattableString.Invariant($"{command.Pod}-{command.Container}-{time.GetLocalNow():yyyyMMdd-HHmmss}.log");

        // Set inside the callback just before LogRefusedException is thrown, so the catch can read
        // it after SaveAsync ends.
        PodLogEntry? refused = null;

        try {
            var path = await files.SaveAsync(suggested, async (file, token) => {
                var reading = await gateway.ReadLogAsync(command.Context, command.Namespace, command.Pod, command.Container, command.Previous, command.Timestamps, token).ConfigureAwait(false);

                if (reading.Log is not { } log) {
                    refused = reading.Refusal;
                    throw new LogRefusedException();
                }

                await using (log.ConfigureAwait(false))
                    await log.CopyToAsync(file, token).ConfigureAwait(false);
            }, cancellationToken).ConfigureAwait(false);

            return new PodLogDownload { Path = path };
        } catch (LogRefusedException) {
            return new PodLogDownload { Refusal = PodLogRefusals.Of(refused) };
        } catch (Exception error) when (error is System.IO.IOException or System.Net.Http.HttpRequestException or UnauthorizedAccessException) {
            return new PodLogDownload { Refusal = new PodLogRefusal { Kind = PodLogRefusalKind.Rejected, Message = error.Message } };
        }
    }

    private sealed class LogRefusedException : Exception;
}
