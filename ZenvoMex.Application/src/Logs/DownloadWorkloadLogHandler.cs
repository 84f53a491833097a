/*
 * Writes workload log lines that are already rendered to a file the user picks. Each line is
 * written with a "\n" ending, as UTF-8 without a byte-order mark. The writer leaves the dialog's
 * stream open, so closing it stays with the file dialog. I/O and access errors become a Rejected
 * refusal rather than an exception.
 */
using System.Text;

using ZenvoMex.Contracts.Logs;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;

namespace ZenvoMex.Application.Logs;

internal sealed class DownloadWorkloadLogHandler(IFileDialogs files, TimeProvider time) : ICommandHandler<DownloadWorkloadLog, PodLogDownload> {
    public async Task<PodLogDownload> HandleAsync(DownloadWorkloadLog command, CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(command);

        var suggested = FormattableString.Invariant($"{command.Name}-{command.Container}-{time.GetLocalNow():yyyyMMdd-HHmmss}.log");

        try {
            var path = await files.SaveAsync(suggested, async (file, token) => {
                var writer = new StreamWriter(file, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), leaveOpen: true) { NewLine = "\n" };

                // Disposing the writer flushes buffered text into the file before the callback
                // returns; leaveOpen keeps the stream itself open.
                await using (writer.ConfigureAwait(false)) {
                    foreach (var line in command.Lines)
                        await writer.WriteLineAsync(line.AsMemory(), token).ConfigureAwait(false);
                }
            }, cancellationToken).ConfigureAwait(false);

            return new PodLogDownload { Path = path };
        } catch (Exception error) when (error is System.IO.IOException or UnauthorizedAccessException) {
            return new PodLogDownload { Refusal = new PodLogRefusal { Kind = PodLogRefusalKind.Rejected, Message = error.Message } };
        }
    }
}
