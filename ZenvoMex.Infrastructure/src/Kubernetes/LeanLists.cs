using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>What one listing read, one record per resource.</summary>
internal sealed record LeanListing<TItem>
{
    /// <summary>What was read.</summary>
    public required IReadOnlyList<TItem> Items { get; init; }

    /// <summary>The resource version the first page reported, or null.</summary>
    public string? Version { get; init; }

    /// <summary>Whether the tool's upper bound on one listing stopped the reading.</summary>
    public bool Truncated { get; init; }
}

/// <summary>One page of a kind.</summary>
internal sealed record LeanPage
{
    /// <summary>How many resources to return.</summary>
    public required int Limit { get; init; }

    /// <summary>Where the previous page ended.</summary>
    public string? From { get; init; }

    /// <summary>What the resources must carry.</summary>
    public string? Labels { get; init; }

    /// <summary>What the resources must be.</summary>
    public string? Fields { get; init; }
}

/// <summary>
/// Reading a kind's resources in pages, discarding the managed-field records the serializer
/// would otherwise keep (often the bulk of a resource), and concatenating pages until a bound.
/// </summary>
internal static class LeanLists
{
    /// <summary>The data the serializer reads, less the managed-field records.</summary>
    internal static JsonSerializerOptions Options { get; } = LeanOptions();

    private const string TheManagedFields = "managedFields";

    private const string Accepted = "application/json";

    /// <summary>One page of the kind.</summary>
    public static async Task<TList> ReadAsync<TList>(IKubernetes client, ResourceKind kind, string? space, LeanPage page, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(page);

        // The cast reaches the underlying HTTP client so the body can be streamed with these
        // options; any other IKubernetes implementation throws here.
        var kubernetes = (k8s.Kubernetes)client;
        using var request = await ResourceMetadata.RequestAsync(kubernetes, kind, space, QueryOf(page), Accepted, token).ConfigureAwait(false);
        // Headers-only completion lets the body be deserialized as a stream instead of buffered
        // whole.
        using var response = await kubernetes.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The body of a failed answer is read into the exception so the cluster's reason is
            // kept.
            var reason = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            throw new HttpOperationException("The listing of " + kind.Name + " answered " + (int)response.StatusCode + ".") { Response = new HttpResponseMessageWrapper(response, reason) };
        }

        await using var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        // A body of JSON null gives no list, which is reported as a failure rather than returned.
        return await JsonSerializer.DeserializeAsync<TList>(body, Options, token).ConfigureAwait(false)
            ?? throw new HttpOperationException("The listing of " + kind.Name + " answered nothing.") { Response = new HttpResponseMessageWrapper(response, string.Empty) };
    }

    /// <summary>Pages until every resource is read, the upper bound is reached or there is no next page.</summary>
    public static async Task<LeanListing<TItem>> ListAsync<TList, TItem>(IKubernetes client, ResourceKind kind, string? space, ListingLimits limits, CancellationToken token, string? fields = null)
        where TList : IItems<TItem>, IMetadata<V1ListMeta>
    {
        ArgumentNullException.ThrowIfNull(limits);

        var items = new List<TItem>();
        string? current = null;
        string? version = null;
        do
        {
            // Each page asks for no more than what remains under the cap: with a page size of 500
            // and a cap of 1200, the third page asks for 200.
            var list = await ReadAsync<TList>(client, kind, space, new() { Limit = Math.Min(limits.PageSize, limits.Cap - items.Count), From = current, Fields = fields }, token).ConfigureAwait(false);
            items.AddRange(list.Items ?? new List<TItem>());

            // Only the first page's version is kept, so a later page cannot replace the version
            // the listing started from.
            if (version is null)
            {
                var seen = list.Metadata?.ResourceVersion;
                version = string.IsNullOrEmpty(seen) ? null : seen;
            }

            var next = list.Metadata?.ContinueProperty;
            current = string.IsNullOrEmpty(next) ? null : next;
        }
        while (current is not null && items.Count < limits.Cap);

        // Truncated is true only when the cap stopped the reading while a next page remained.
        return new() { Items = items, Version = version, Truncated = current is not null };
    }

    private static string QueryOf(LeanPage page)
    {
        var builder = new StringBuilder("limit=").Append(page.Limit.ToString(CultureInfo.InvariantCulture));
        if (page.From is not null)
        {
            builder.Append("&continue=").Append(Uri.EscapeDataString(page.From));
        }

        if (page.Labels is not null)
        {
            builder.Append("&labelSelector=").Append(Uri.EscapeDataString(page.Labels));
        }

        // Each value is escaped because selectors and continue tokens can hold characters such as
        // "=", "," and "!".
        return page.Fields is null ? builder.ToString() : builder.Append("&fieldSelector=").Append(Uri.EscapeDataString(page.Fields)).ToString();
    }

    private static JsonSerializerOptions LeanOptions()
    {
        JsonSerializerOptions? kubernetes = null;
        // The library's own options are captured so converters and naming match what it would use
        // itself.
        KubernetesJson.AddJsonOptions(options => kubernetes = options);

        return new JsonSerializerOptions(kubernetes!)
        {
            TypeInfoResolver = (kubernetes!.TypeInfoResolver ?? new DefaultJsonTypeInfoResolver()).WithAddedModifier(info =>
            {
                // Only object metadata carries the managed-field records; every other type keeps
                // all its properties.
                if (info.Type != typeof(V1ObjectMeta))
                {
                    return;
                }

                // Walking from the end keeps removal from shifting the indices still to be
                // visited.
                for (var at = info.Properties.Count - 1; at >= 0; at--)
                {
                    if (string.Equals(info.Properties[at].Name, TheManagedFields, StringComparison.Ordinal))
                    {
                        info.Properties.RemoveAt(at);
                    }
                }
            }),
        };
    }
}
