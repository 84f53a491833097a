using ZenvoMex.Contracts.Logs;

using Jalronor.Sdk.Application.Commands;

namespace ZenvoMex.Application.Logs;

/// <summary>Save one container's log, as it stands, to a file chosen by the user.</summary>
public sealed record DownloadPodLog : ICommand<PodLogDownload> {
    public required string Context { get; init; }

    public required string Namespace { get; init; }

    public required string Pod { get; init; }

    public required string Container { get; init; }

    /// <summary>The previous run's log instead of the current one.</summary>
    public bool Previous { get; init; }

    public bool Timestamps { get; init; }
}
