/*
 * Finds reachable Prometheus endpoints in four steps that SearchAsync runs in order: list service
 * names by label, read each service, turn it into an endpoint through one of its ports, and send
 * each endpoint a test query. Every fan-out goes through AtOnceAsync, which keeps each result at
 * its input's index, and the final filter relies on that to pair endpoints with their answers by
 * position. Forbidden responses mostly become empty or null results rather than errors, and the
 * search reports whether any test query was forbidden. The only instance state is the time
 * provider, which is handed to every PrometheusApi.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Resources;
using ZenvoMex.Infrastructure.Kubernetes;

namespace ZenvoMex.Infrastructure.Prometheus;

// Finds Prometheus services by their usual labels, cluster-wide or, when that is forbidden, namespace by
// namespace. A service is a candidate through its `web` or `http-web` port, or else port 9090, and every
// candidate that answers `vector(1)` is kept, operated servers first.
internal sealed class PrometheusDiscovery(TimeProvider time)
{
    /// <summary>
    /// Only success matters for this query: AskAsync awaits the result and discards it.
    /// </summary>
    internal const string TheCheck = "vector(1)";
    internal const int MostAtOnce = 8;
    /// <summary>
    /// Page size for each list call; the listing loops keep reading pages until the continuation
    /// token is null.
    /// </summary>
    private const int ThePage = 500;
    private const int ThePort = 9090;

    private static readonly string[] Selectors =
    [
        "app.kubernetes.io/name=prometheus",
        "app=prometheus",
        "operated-prometheus=true"
    ];

    private static readonly string[] PortNames = ["web", "http-web"];

    public async Task<PrometheusSearch> SearchAsync(IKubernetes client, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(client);

        IReadOnlyList<(string Namespace, string Service)> listed = await ListedAsync(client, cancellationToken)
            .ConfigureAwait(false);
        // ReadAsync returns null for services that are forbidden or gone, so this list can hold
        // nulls, and OfType<V1Service> below drops them.
        var services = await AtOnceAsync(listed, (service, token) => ReadAsync(client, service, token),
                cancellationToken)
            .ConfigureAwait(false);
        // EndpointOf returns null when no port fits, and OfType drops those too; the ordinal sort
        // makes the result order independent of which parallel read finished first.
        var endpoints = services.OfType<V1Service>().Select(EndpointOf).OfType<PrometheusEndpoint>().Distinct()
            .OrderBy(endpoint => endpoint.IsOperated ? 0 : 1)
            .ThenBy(endpoint => endpoint.Namespace, StringComparer.Ordinal)
            .ThenBy(endpoint => endpoint.Service, StringComparer.Ordinal)
            .ToList();
        // answers[i] belongs to endpoints[i], because AtOnceAsync stores each answer at its item's
        // index.
        var answers = await AtOnceAsync(endpoints, (candidate, token) => AskAsync(client, candidate, token),
                cancellationToken)
            .ConfigureAwait(false);

        // Forbidden is set if any candidate was forbidden, even when others answered; for example,
        // answers Answered and Forbidden give one endpoint and Forbidden true.
        return new PrometheusSearch
        {
            Endpoints = [.. endpoints.Where((_, index) => answers[index] == Answer.Answered)],
            Forbidden = answers.Contains(Answer.Forbidden)
        };
    }

    /// <summary>
    /// Once cancellation is requested this returns false, so the exception propagates instead of
    /// being counted as a silent non-answer; exception types not listed here also propagate.
    /// </summary>
    internal static bool Unanswered(Exception exception, CancellationToken cancellationToken) =>
        !cancellationToken.IsCancellationRequested &&
        exception is HttpOperationException or HttpRequestException or JsonException or InvalidDataException
            or TimeoutException;

    private async Task<Answer> AskAsync(IKubernetes client, PrometheusEndpoint candidate,
        CancellationToken cancellationToken)
    {
        try
        {
            await new PrometheusApi(client, candidate, time).QueryAsync(TheCheck, cancellationToken).ConfigureAwait(false);
            return Answer.Answered;
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.Forbidden)
        {
            // This catch must stay before the general one, because a 403 also satisfies Unanswered
            // and would otherwise be reported as None.
            return Answer.Forbidden;
        }
        catch (Exception exception) when (Unanswered(exception, cancellationToken))
        {
            return Answer.None;
        }
    }

    // The cluster-wide listing is asked first, and the namespaces one by one only when cluster-wide
    // services are forbidden; a forbidden namespace then simply adds nothing.
    private static async Task<IReadOnlyList<(string Namespace, string Service)>> ListedAsync(IKubernetes client,
        CancellationToken cancellationToken)
    {
        // Holds one list per selector, or per namespace and selector pair, which are merged and
        // deduplicated at the end.
        IReadOnlyList<IReadOnlyList<(string Namespace, string Service)>> listed;

        try
        {
            // A 403 escaping any of the three selector listings abandons the whole cluster-wide
            // pass, including results from the other selectors.
            listed = await AtOnceAsync(Selectors,
                    (selector, token) => ListedAsync(client, null, selector, token), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.Forbidden)
        {
            // If listing namespaces is forbidden too, spaces is empty and the fallback finds no
            // services.
            var spaces = await NamespacesAsync(client, cancellationToken).ConfigureAwait(false);
            // Every namespace is paired with every selector, so three namespaces give nine
            // listings.
            IReadOnlyList<(string Namespace, string Selector)> asked =
                [.. spaces.SelectMany(space => Selectors.Select(selector => (space, selector)))];
            listed = await AtOnceAsync(asked, async (pair, token) =>
                {
                    try
                    {
                        return await ListedAsync(client, pair.Namespace, pair.Selector, token)
                            .ConfigureAwait(false);
                    }
                    catch (HttpOperationException caught) when (caught.Response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        return [];
                    }
                }, cancellationToken)
                .ConfigureAwait(false);
        }

        // The same service can match several selectors, and Distinct on the tuples keeps it once.
        return [.. listed.SelectMany(each => each).Distinct()];
    }

    private static async Task<IReadOnlyList<(string Namespace, string Service)>> ListedAsync(IKubernetes client,
        string? space, string selector, CancellationToken cancellationToken)
    {
        // A null space asks across all namespaces.
        List<(string Namespace, string Service)> listed = [];
        string? continuation = null;

        do
        {
            var page = await ResourceMetadata.ReadAsync(client, ResourceKinds.Services, space, ThePage, continuation,
                    cancellationToken, null, selector)
                .ConfigureAwait(false);
            // Items without a namespace are skipped, because reading a service needs one.
            listed.AddRange(page.Items.Where(item => item.Namespace is not null)
                .Select(item => (item.Namespace!, item.Name)));
            continuation = page.Continue;
        } while (continuation is not null);

        return listed;
    }

    private static async Task<IReadOnlyList<string>> NamespacesAsync(IKubernetes client,
        CancellationToken cancellationToken)
    {
        List<string> spaces = [];

        try
        {
            string? continuation = null;

            do
            {
                var page = await ResourceMetadata.ReadAsync(client, ResourceKinds.Namespaces, null,
                        ThePage, continuation, cancellationToken, null, null)
                    .ConfigureAwait(false);
                spaces.AddRange(page.Items.Select(item => item.Name));
                continuation = page.Continue;
            } while (continuation is not null);
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.Forbidden)
        {
            // A 403 on any page discards the names already collected from earlier pages.
            return [];
        }

        return spaces;
    }

    private static async Task<V1Service?> ReadAsync(IKubernetes client, (string Namespace, string Service) service,
        CancellationToken cancellationToken)
    {
        try
        {
            return await client.CoreV1.ReadNamespacedServiceAsync(service.Service, service.Namespace,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode is HttpStatusCode.Forbidden
                                                           or HttpStatusCode.NotFound)
        {
            // A service that was deleted after listing, or that cannot be read, becomes null
            // instead of failing the search.
            return null;
        }
    }

    // Runs up to eight asks at a time and keeps each answer at its item's index.
    private static async Task<IReadOnlyList<TAnswer>> AtOnceAsync<TItem, TAnswer>(
        IReadOnlyList<TItem> items, Func<TItem, CancellationToken, Task<TAnswer>> asked,
        CancellationToken cancellationToken)
    {
        // Each parallel body writes only its own slot, so the array needs no locking.
        var answers = new TAnswer[items.Count];

        // An exception from any ask propagates out of this call, and the answers already gathered
        // are lost.
        await Parallel.ForEachAsync(Enumerable.Range(0, items.Count),
                new ParallelOptions { MaxDegreeOfParallelism = MostAtOnce, CancellationToken = cancellationToken },
                async (index, token) => answers[index] = await asked(items[index], token).ConfigureAwait(false))
            .ConfigureAwait(false);

        return answers;
    }

    private static PrometheusEndpoint? EndpointOf(V1Service service)
    {
        IList<V1ServicePort> ports = service.Spec?.Ports ?? [];
        // The first port named web wins, then the first named http-web, then the first numbered
        // 9090; for example, ports metrics:8080 and http-web:9090 select http-web.
        V1ServicePort? port = PortNames.Select(name => ports.FirstOrDefault(each =>
                string.Equals(each.Name, name, StringComparison.Ordinal)))
            .FirstOrDefault(each => each is not null) ?? ports.FirstOrDefault(each => each.Port == ThePort);

        // The endpoint's port is the port's name when it has one, otherwise its number as
        // invariant text, so an unnamed 9090 gives "9090".
        return port is not null
            ? new()
            {
                Namespace = service.Metadata.NamespaceProperty,
                Service = service.Metadata.Name,
                Port = string.IsNullOrEmpty(port.Name)
                    ? port.Port.ToString(CultureInfo.InvariantCulture)
                    : port.Name
            }
            : null;
    }

    private enum Answer
    {
        /// <summary>
        /// The query failed with an exception that Unanswered accepts, so the candidate is dropped
        /// without being reported as forbidden.
        /// </summary>
        None,
        Answered,
        Forbidden
    }
}
