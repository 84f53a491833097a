using ZenvoMex.Contracts.Logs;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Logs;

/// <summary>Names why a log cannot be read, from what the cluster handed back.</summary>
internal static class PodLogRefusals
{
    /// <summary>The refusal a log entry that is not a line tells of; none at all is a read that failed.</summary>
    public static PodLogRefusal Of(PodLogEntry? entry) => new()
    {
        Kind = entry?.Kind switch
        {
            PodLogEntryKind.Forbidden => PodLogRefusalKind.Forbidden,
            PodLogEntryKind.NotFound => PodLogRefusalKind.NotFound,
            PodLogEntryKind.NotStarted => PodLogRefusalKind.ContainerNotYetStarted,
            _ => PodLogRefusalKind.Other,
        },
        Message = entry?.Text is { Length: > 0 } text ? text : "The log could not be read.",
    };

    /// <summary>The refusal a failed read's error tells of, by its code.</summary>
    public static PodLogRefusal Of(Error? error) => new()
    {
        Kind = error?.Code switch
        {
            "resource.forbidden" => PodLogRefusalKind.Forbidden,
            "resource.not-found" => PodLogRefusalKind.NotFound,
            _ => PodLogRefusalKind.Other,
        },
        Message = error?.Message ?? "The log could not be read.",
    };
}
