using System.Text.Json;
using k8s;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>
/// One Prometheus's account of its own API, retrieved through a Kubernetes service proxy and read as
/// objects.
/// </summary>
internal sealed class PrometheusApi(IKubernetes client, PrometheusEndpoint endpoint, TimeProvider time)
{
    /// <summary>The longest one Prometheus is waited on for. It is a remote API inside the cluster; one that
    /// does not answer at all is not a reading to wait through.</summary>
    public static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    /// <summary>What each sample of a series is.</summary>
    public Task<IReadOnlyList<PrometheusResult>> QueryAsync(string query, CancellationToken cancellationToken)
        => AskAsync($"api/v1/query?query={Uri.EscapeDataString(query)}", cancellationToken);

    /// <summary>What each series of a range is, one sample at each of the times between the two.</summary>
    public Task<IReadOnlyList<PrometheusResult>> RangeAsync(string query, DateTimeOffset start,
                                                            DateTimeOffset end, TimeSpan step,
                                                            CancellationToken cancellationToken)
        => AskAsync(RangePath(query, start, end, step), cancellationToken);

    /// <summary>
    /// The answer a query of a range's series answers, the success or the error it reports for itself, so a
    /// query this Prometheus does not understand is a reading of nothing rather than the cluster
    /// unreachable.
    /// </summary>
    public async Task<PrometheusResponse> RangeAnswerAsync(string query, DateTimeOffset start,
                                                           DateTimeOffset end, TimeSpan step,
                                                           CancellationToken cancellationToken)
        => await AnswerAsync(RangePath(query, start, end, step), cancellationToken);

    private async Task<IReadOnlyList<PrometheusResult>> AskAsync(string path, CancellationToken cancellationToken)
    {
        var response = await AnswerAsync(path, cancellationToken);
        // Both a reported success and its data are needed; a success with no data is treated as a
        // failure.
        if (response is { Status: "success" } success && success.Data is { } data)
        {
            return data.Result;
        }

        // The error text is whatever Prometheus reported, and may be empty when the answer gave
        // none.
        throw new InvalidDataException("The Prometheus did not succeed: " + response.Error);
    }

    /// <summary>
    /// Times are whole Unix seconds and the step is truncated to whole seconds, so a step of 90.7
    /// seconds is sent as "90s"; a step below one second becomes "0s".
    /// </summary>
    private static string RangePath(string query, DateTimeOffset start, DateTimeOffset end, TimeSpan step)
        => FormattableString.Invariant(
            $"api/v1/query_range?query={Uri.EscapeDataString(query)}&start={start.ToUnixTimeSeconds()}&end={end.ToUnixTimeSeconds()}&step={(long)step.TotalSeconds}s");

    /// <summary>
    /// What a reading of Prometheus says for itself when it has been refused, or <c>null</c> when it cannot
    /// be read.
    /// </summary>
    private static PrometheusResponse? ErrorOf(string content)
    {
        // An empty body carries no error to report.
        if (string.IsNullOrEmpty(content))
        {
            return null;
        }

        try
        {
            var response = JsonSerializer.Deserialize(content, PrometheusJsonContext.Default.PrometheusResponse);
            // An answer with no error text is not a refusal, so it yields null like an unreadable
            // one.
            return response is { Error: { Length: > 0 } } ? response : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private async Task<PrometheusResponse> AnswerAsync(string path, CancellationToken cancellationToken)
    {
        // The limit runs on the injected clock, so a test clock can expire it without waiting ten
        // seconds.
        using var expired = new CancellationTokenSource(Limit, time);
        // Either the caller's cancellation or the limit stops the request and the reading of its
        // body.
        using var limited = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, expired.Token);

        try
        {
            // The body is read inside this scope, so the limit covers the download as well as the
            // connection.
            await using var answer = await client.CoreV1.ConnectGetNamespacedServiceProxyWithPathAsync(
                endpoint.Service + ":" + endpoint.Port, endpoint.Namespace, path, null, limited.Token);

            var response = await JsonSerializer.DeserializeAsync(answer,
                PrometheusJsonContext.Default.PrometheusResponse, limited.Token);
            return response ?? throw new InvalidDataException("The Prometheus answered nothing.");
        }
        catch (k8s.Autorest.HttpOperationException refused) when (ErrorOf(refused.Response.Content) is { } said)
        {
            return said;
        }
        catch (OperationCanceledException) when (expired.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            throw new TimeoutException($"The Prometheus {endpoint.Name} did not answer within {Limit}.");
        }
    }
}
