/*
 * Renders the log view's buffered lines as plain text, one string per line, and dispatches them as
 * a DownloadWorkloadLog command, returning the dispatcher's PodLogDownload task unchanged.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Logs;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Ui.Components.Logs;

namespace ZenvoMex.Ui.Screens.Cluster;

// The download handler. Renders the log view's lines into plain text and hands that off.
internal sealed class DownloadLogLinesHandler(IDispatcher dispatcher)
    : ICommandHandler<DownloadLogLines, PodLogDownload>
{
    private readonly IDispatcher _dispatcher = dispatcher;

    public Task<PodLogDownload> HandleAsync(
        DownloadLogLines command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var lines = new List<string>();
        foreach (var line in command.Lines.Items)
        {
            // The end marker carries no log text, so it is left out of the download.
            if (line.IsEnd) continue;

            // OfType<string> drops the null parts, so a line with no timestamp or source comes out
            // as just its text with no stray spaces; timestamps use the invariant round-trip "O"
            // format.
            lines.Add(string.Join(' ', new[]
            {
                line.At?.ToString("O", CultureInfo.InvariantCulture),
                line.Source?.Name,
                line.Text
            }.OfType<string>()));
        }

        return _dispatcher.SendAsync(new DownloadWorkloadLog
        {
            Name = command.Name,
            Container = command.Container,
            Lines = lines
        }, cancellationToken);
    }
}
