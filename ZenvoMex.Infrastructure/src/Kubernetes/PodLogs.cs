using ZenvoMex.Application.Logs;
using System.Globalization;
using System.Net;
using k8s.Models;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Mapping between the Kubernetes API and this product's log vocabulary — the container
/// catalogue, the refusals, and the timestamp each line arrives as.
/// </summary>
internal static class PodLogs
{
    private const string TheWaitingToStart = "waiting to start";

    /// <summary>
    /// <see cref="DateTimeOffset"/> parses at most seven fraction digits, one per tick; any
    /// further digits are cut off before parsing.
    /// </summary>
    private const int TheDigitsOfATick = 7;

    public static IReadOnlyList<PodContainer> ContainersOf(V1Pod pod)
    {
        ArgumentNullException.ThrowIfNull(pod);

        var containers = new List<PodContainer>();
        // Init containers come first, each group in spec order, so the catalogue follows the order
        // the containers run in.
        containers.AddRange(Read(pod.Spec?.InitContainers, pod.Status?.InitContainerStatuses, init: true));
        containers.AddRange(Read(pod.Spec?.Containers, pod.Status?.ContainerStatuses, init: false));
        return containers;
    }

    /// <summary>
    /// A status the API returned always becomes a rendering — a refusal reported as an empty
    /// log would claim the workload said nothing.
    /// </summary>
    public static PodLogEntry RefusalOf(HttpStatusCode status, string message)
    {
        // Any status not listed below, including other 400s, is reported as a plain failure
        // carrying the API's message.
        PodLogEntryKind kind = status switch
        {
            HttpStatusCode.Forbidden => PodLogEntryKind.Forbidden,
            HttpStatusCode.NotFound => PodLogEntryKind.NotFound,

            // The message is the only distinction the API offers; the streaming endpoints
            // refuse a container that has not started with exactly this text.
            HttpStatusCode.BadRequest when message.Contains(TheWaitingToStart, StringComparison.OrdinalIgnoreCase)
                => PodLogEntryKind.NotStarted,

            _ => PodLogEntryKind.Failed,
        };

        return PodLogEntry.Refused(kind, message);
    }

    /// <summary>
    /// One line from the stream. With timestamps requested, every line the log endpoint
    /// returns is prefixed with its RFC 3339 timestamp and a space; the body after that
    /// prefix is passed through untouched.
    /// </summary>
    public static PodLogEntry LineOf(string written, bool timestamps)
    {
        ArgumentNullException.ThrowIfNull(written);

        if (!timestamps)
            return PodLogEntry.Line(written);

        // Only the first space separates the stamp from the body; any later spaces belong to the
        // body.
        var separator = written.IndexOf(' ', StringComparison.Ordinal);
        // When the prefix does not parse, the whole line, prefix included, is kept as the body
        // with no timestamp.
        if (Prefix(separator < 0 ? written : written[..separator]) is not { } stamped)
            return PodLogEntry.Line(written);

        // A line with no space at all is a lone timestamp, so its body is empty.
        return PodLogEntry.Line(separator < 0 ? string.Empty : written[(separator + 1)..], stamped);
    }

    /// <summary>
    /// The instant of an RFC 3339 timestamp, or nothing when the text does not start with a
    /// digit or does not parse.
    /// </summary>
    private static DateTimeOffset? Prefix(string instant)
    {
        // The API may render more fraction digits than DateTimeOffset.TryParse accepts; the
        // surplus is dropped so the timestamp still parses.
        var point = instant.IndexOf('.', StringComparison.Ordinal);
        if (point >= 0)
        {
            var after = point + 1;
            while (after < instant.Length && char.IsAsciiDigit(instant[after]))
                after++;

            // Example: ".123456789Z" has nine fraction digits and becomes ".1234567Z"; the zone
            // suffix after the digits is kept.
            var digits = after - point - 1;
            if (digits > TheDigitsOfATick)
                instant = string.Concat(instant.AsSpan(0, point + 1 + TheDigitsOfATick), instant.AsSpan(after));
        }

        // Requiring a leading digit keeps ordinary text from being read as a date, and a stamp
        // without an offset is taken as UTC.
        return instant.Length > 0 && char.IsAsciiDigit(instant[0])
               && DateTimeOffset.TryParse(instant, CultureInfo.InvariantCulture,
                   DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : null;
    }

    private static IEnumerable<PodContainer> Read(IList<V1Container>? specified, IList<V1ContainerStatus>? statuses, bool init)
    {
        return (specified ?? []).Select(container =>
        {
            // Statuses are matched to containers by name; a container with no matching status
            // reads as Waiting with 0 restarts.
            var status = (statuses ?? []).FirstOrDefault(each => each.Name == container.Name);

            return new PodContainer
            {
                Name = container.Name,
                IsInit = init,
                Phase = status?.State switch
                {
                    { Running: not null } => ContainerPhase.Running,
                    { Terminated: not null } => ContainerPhase.Terminated,
                    _ => ContainerPhase.Waiting,
                },
                Restarts = status?.RestartCount ?? 0,
                LastTermination = status?.LastState?.Terminated is { } last
                    ? new ContainerTermination { Reason = last.Reason ?? string.Empty, ExitCode = last.ExitCode }
                    : null,
            };
        });
    }
}
