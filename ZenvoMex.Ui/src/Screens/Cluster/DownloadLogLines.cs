/*
 * A command carrying a name, a container and log lines, and answered with a pod log download.
 */
using ZenvoMex.Ui.Components.Logs;
using ZenvoMex.Application.Logs;
using ZenvoMex.Contracts.Logs;
using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Ui.Screens.Cluster;

internal sealed record DownloadLogLines : ICommand<PodLogDownload>
{
    public required string Name { get; init; }

    public required string Container { get; init; }

    public required LogLines Lines { get; init; }
}
