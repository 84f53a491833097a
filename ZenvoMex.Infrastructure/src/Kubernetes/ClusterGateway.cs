/*
 * Opens a Kubernetes connection for a named context and streams pod logs through it. OpenAsync
 * builds a client from the merged configuration and asks the server for its version and
 * namespaces. Only once both answer does it keep the client and a WatchResponses for that context,
 * in dictionaries keyed by context. FollowLogAsync looks the client up in the same dictionary, so
 * it needs a successful OpenAsync for that context first. Failures come back as values: a Failed
 * opening, or a refused log entry.
 */
namespace ZenvoMex.Infrastructure.Kubernetes;

using System.Runtime.CompilerServices;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Logs;

internal sealed partial class ClusterGateway : IClusterGateway, IDisposable
{
    public async Task<ClusterOpening> OpenAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(context);
        Close(context);
        await ThePathOfTheLoginShellAsync(cancellationToken);

        using var stoppage = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source stops the opening either when the caller cancels or when _limit
        // elapses, whichever comes first.
        stoppage.CancelAfter(_limit);
        IKubernetes? unstoredClient = null;
        try
        {
            var responses = new WatchResponses();
            var configuration = await MergedAsync(stoppage.Token);
            var client = await ClientAsync(configuration, context, responses, stoppage.Token);
            // The client is disposed in finally unless it gets stored, so a failed version or
            // namespace call does not leak it.
            unstoredClient = client;

            var version = await client.Version.GetCodeAsync(stoppage.Token);
            var namespaces = await NamespacesAsync(client, stoppage.Token);

            // A base URI ending in '/' is stored without it.
            var address = client.BaseUri.OriginalString.TrimEnd('/');
            _clients[context] = client;
            _watchResponses[context] = responses;
            // Once stored, the dictionaries own the client, so finally must not dispose it.
            unstoredClient = null;

            return ClusterOpening.Opened(
                new ClusterServer
                {
                    Address = address,
                    Version = version.GitVersion,
                    Platform = version.Platform ?? string.Empty,
                    BuildDate = DateTimeOffset.TryParse(
                        version.BuildDate, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : null
                }, namespaces);
        }
        catch (Exception failure) when (FailureOf(failure, stoppage, cancellationToken) is { } error)
        {
            // This runs only when FailureOf maps the exception to an error; any other exception
            // propagates, and finally still runs.
            return ClusterOpening.Failed(error);
        }
        finally
        {
            unstoredClient?.Dispose();
        }
    }

    public async IAsyncEnumerable<PodLogEntry> FollowLogAsync(
        string context, string? @namespace, string pod, string container,
        int tailLines, bool previous, bool timestamps,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentException.ThrowIfNullOrWhiteSpace(pod);
        ArgumentException.ThrowIfNullOrWhiteSpace(container);
        ArgumentOutOfRangeException.ThrowIfNegative(tailLines);

        // An unknown context yields a single Failed entry rather than throwing.
        if (!_clients.TryGetValue(context, out var client))
        {
            yield return PodLogEntry.Refused(PodLogEntryKind.Failed, NotOpen(context));
            yield break;
        }

        Stream? stream = null;
        PodLogEntry? refusal = null;
        try
        {
            // A previous run has ended, so its log is read once; the current run is followed until
            // the stream closes or the token is cancelled.
            // A tail of 0 is "All": the whole log, so no tail is asked for.
            stream = await client.CoreV1.ReadNamespacedPodLogAsync(
                pod, SpaceOf(@namespace), container,
                follow: !previous, previous: previous,
                tailLines: tailLines == 0 ? null : tailLines, timestamps: timestamps,
                cancellationToken: cancellationToken);
        }
        catch (HttpOperationException failure)
        {
            // The status code and the API status message (or Said's text when the body has none)
            // decide the refused entry.
            refusal = PodLogs.RefusalOf(
                failure.Response.StatusCode,
                ApiStatus.Of(failure.Response.Content)?.Message ?? Said(failure));
        }
        catch (Exception failure) when (Lost(failure, cancellationToken))
        {
            refusal = PodLogEntry.Refused(PodLogEntryKind.Failed, Innermost(failure).Message);
        }

        // C# forbids yield return inside a try that has a catch, so failures are recorded there
        // and yielded here.
        if (refusal is not null || stream is null)
        {
            yield return refusal ?? PodLogEntry.Refused(PodLogEntryKind.Failed, $"The log of '{pod}' answered no body.");
            yield break;
        }

        // The stream is disposed when reading ends, and also when the consumer stops enumerating
        // early.
        await using (stream)
        {
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            while (true)
            {
                string? line;
                try
                {
                    line = await reader.ReadLineAsync(cancellationToken);
                }
                catch (Exception failure) when (Lost(failure, cancellationToken))
                {
                    // A failed read ends the loop like end of stream, but the failure replaces
                    // Ended as the final entry.
                    refusal = PodLogEntry.Refused(PodLogEntryKind.Failed, Innermost(failure).Message);
                    line = null;
                }

                if (line is null)
                {
                    break;
                }

                yield return PodLogs.LineOf(line, timestamps);
            }
        }

        // A stream read to its end finishes with Ended; a read failure finishes with that failure.
        yield return refusal ?? PodLogEntry.Ended();
    }
}
