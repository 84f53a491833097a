using ZenvoMex.Contracts.Logs;

using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Application.Logs;

/// <summary>Save the merged log of a workload's pods to a file chosen by the user.</summary>
public sealed record DownloadWorkloadLog : ICommand<PodLogDownload> {
    /// <summary>
    /// Name and Container only form the suggested file name; Lines are written in order, one per
    /// line.
    /// </summary>
    public required string Name { get; init; }

    public required string Container { get; init; }

    /// <summary>The rendered lines.</summary>
    public required IReadOnlyList<string> Lines { get; init; }
}
