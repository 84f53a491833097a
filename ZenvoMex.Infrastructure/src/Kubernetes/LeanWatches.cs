/*
 * Turns a Kubernetes watch into a stream of ResourceEvent values. ReadAsync sends the request
 * built from QueryOf and reads only the headers first. A 410 status or any other failed status
 * becomes a single closing event. Otherwise it yields Opened, then reads the body line by line,
 * with EventOfAsync turning each line into an event or skipping it. Expired and Failed events end
 * the stream, and exceptions the lost predicate accepts become Failed events carrying the
 * innermost exception's message.
 */
namespace ZenvoMex.Infrastructure.Kubernetes;

using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using ZenvoMex.Application.Resources;
using ZenvoMex.Domain.Resources;

internal static class LeanWatches
{
    internal const string Whole = "application/json";

    /// <summary>
    /// The lost predicate decides which exceptions are turned into Failed events; any exception it
    /// rejects leaves the enumeration as a thrown exception.
    /// </summary>
    public static async IAsyncEnumerable<ResourceEvent> ReadAsync(
        IKubernetes client,
        ResourceKind kind,
        string? space,
        LeanWatch watch,
        Func<Exception, bool> lost,
        [EnumeratorCancellation] CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(watch);
        ArgumentNullException.ThrowIfNull(lost);

        // The concrete Kubernetes type is needed for its HttpClient, so any other IKubernetes
        // implementation makes this cast throw.
        var kubernetes = (Kubernetes)client;
        HttpResponseMessage? response = null;
        ResourceEvent? settled = null;
        // Entered only while the send is started, and disposed in the outer finally whether
        // enumeration completes, is stopped early by the consumer, or throws.
        var held = new WatchResponses.Held();

        try
        {
            using (var request = await ResourceMetadata.RequestAsync(kubernetes, kind, space, QueryOf(watch), watch.Accepted, token).ConfigureAwait(false))
            {
                try
                {
                    Task<HttpResponseMessage> sending;
                    using (held.Enter())
                    {
                        // ResponseHeadersRead returns once the headers arrive, so the open-ended
                        // watch body is streamed instead of buffered.
                        sending = kubernetes.HttpClient.SendAsync(
                            request, HttpCompletionOption.ResponseHeadersRead, token);
                    }

                    response = await sending.ConfigureAwait(false);
                    if (response.StatusCode == System.Net.HttpStatusCode.Gone)
                    {
                        // The version asked after is no longer kept, the cursor ran off.
                        settled = ResourceEvent.Expired();
                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        var failure = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                        // Uses the message from the API status body when one parses, else falls
                        // back to text such as "403 Forbidden".
                        settled = ResourceEvent.Failed(ApiStatus.Of(failure)?.Message
                            ?? $"{(int)response.StatusCode} {response.StatusCode}");
                    }
                }
                catch (Exception exception) when (lost(exception))
                {
                    settled = ResourceEvent.Failed(Innermost(exception).Message);
                }

                using (response)
                {
                    // Response is null only when sending threw an accepted exception, and that
                    // path has already set settled; the fallback message covers the remaining
                    // case.
                    if (settled != null || response == null)
                    {
                        yield return settled ?? ResourceEvent.Failed("The API gave no answer.");
                        yield break;
                    }

                    // Opened is yielded only after the headers show a successful status.
                    yield return ResourceEvent.Opened();

                    var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
                    using (var lines = new StreamReader(body))
                    {
                        for (; ; )
                        {
                            string? line = null;
                            ResourceEvent? frame = null;

                            try
                            {
                                // ReadLineAsync returns null at the end of the stream, which the
                                // check below treats as the end of the watch.
                                line = await lines.ReadLineAsync(token).ConfigureAwait(false);
                                if (!string.IsNullOrWhiteSpace(line))
                                    frame = await EventOfAsync(line, watch.Read, token).ConfigureAwait(false);
                            }
                            catch (Exception exception) when (lost(exception) || exception is HttpOperationException)
                            {
                                // HttpOperationException is also caught here, so it becomes a
                                // Failed event instead of ending enumeration with an exception.
                                frame = ResourceEvent.Failed(Innermost(exception).Message);
                            }

                            // If the stream ended because of cancellation, this throws instead of
                            // ending quietly.
                            if (frame == null && line == null)
                            {
                                // The stream ran out without anything else being said.
                                token.ThrowIfCancellationRequested();
                                yield break;
                            }

                            // Blank lines and unrecognised event types give a null frame and are
                            // skipped.
                            if (frame == null) continue;

                            yield return frame;
                            if (frame.Kind is ResourceEventKind.Expired or ResourceEventKind.Failed)
                                yield break;
                        }
                    }
                }
            }
        }
        finally
        {
            held.Dispose();
        }
    }

    /// <summary>
    /// Yields metadata.resourceVersion only when it is a string, and null otherwise.
    /// </summary>
    internal static string? VersionOf(JsonElement resource) =>
        resource.ValueKind == JsonValueKind.Object && resource.TryGetProperty("metadata", out var meta)
            ? TextOf(meta, "resourceVersion")
            : null;

    private static string QueryOf(LeanWatch watch)
    {
        // For example, Version "123" and Labels "app=web" give
        // "watch=true&allowWatchBookmarks=true&resourceVersion=123&labelSelector=app%3Dweb".
        var query = new StringBuilder("watch=true&allowWatchBookmarks=true&resourceVersion=")
            .Append(Uri.EscapeDataString(watch.Version));
        if (watch.Fields != null) query.Append("&fieldSelector=").Append(Uri.EscapeDataString(watch.Fields));
        if (watch.Labels != null) query.Append("&labelSelector=").Append(Uri.EscapeDataString(watch.Labels));
        return query.ToString();
    }

    private static async ValueTask<ResourceEvent?> EventOfAsync(string line, LeanEventReader read, CancellationToken token)
    {
        // A malformed line makes Parse throw, and that exception reaches the caller unless lost
        // accepts it.
        using var document = JsonDocument.Parse(line);
        var root = document.RootElement;
        // With no "object" property, the default element is Undefined, so later TextOf lookups on
        // it give null.
        var resource = root.TryGetProperty("object", out var carried) ? carried : default;

        ResourceEventKind? kind = TextOf(root, "type") switch
        {
            "ADDED" => ResourceEventKind.Added,
            "MODIFIED" => ResourceEventKind.Modified,
            "DELETED" => ResourceEventKind.Deleted,
            "BOOKMARK" => ResourceEventKind.Bookmark,
            // A 410 inside the stream means the version is no longer kept.
            "ERROR" when resource.ValueKind == JsonValueKind.Object
                && resource.TryGetProperty("code", out var code) && code.TryGetInt32(out var status) && status == 410
                => ResourceEventKind.Expired,

            "ERROR" => ResourceEventKind.Failed,

            _ => null,
        };

        // Unknown types map to null and Failed uses the status message or the raw line. Every
        // other kind is built by the read delegate from the carried object.
        return kind switch
        {
            null => null,
            ResourceEventKind.Expired => ResourceEvent.Expired(),
            ResourceEventKind.Failed => ResourceEvent.Failed(TextOf(resource, "message") ?? line),
            { } known => await read(known, resource, token).ConfigureAwait(false),
        };
    }

    private static Exception Innermost(Exception exception)
    {
        // Walks to the deepest exception in the chain, so wrapper exceptions don't hide the
        // underlying message.
        while (exception.InnerException != null)
            exception = exception.InnerException;

        return exception;
    }

    /// <summary>
    /// Gives null when the element isn't an object, the property is missing, or its value isn't a
    /// JSON string.
    /// </summary>
    internal static string? TextOf(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
}
