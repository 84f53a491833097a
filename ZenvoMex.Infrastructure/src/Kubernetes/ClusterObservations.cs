using System.Net;
using System.Runtime.CompilerServices;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Application.Timeline;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// What an opened cluster says for its timeline: its pods, workloads, autoscalers and nodes, and
/// its events, each listed once as the baseline and then watched.
/// </summary>
internal sealed class ClusterObservations(ClusterGateway gateway) : IClusterObservations
{
    public async IAsyncEnumerable<TimelineObservation> ObserveAsync(string context, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A context that is not open has nothing to say; the next start asks again.
        if (gateway.ClientOf(context) is not { } client)
        {
            yield break;
        }

        var mailbox = new ObservationMailbox();
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The first kind whose stream cannot reach the cluster ends the whole observation.
        var following = Task.WhenAny(KindsOf(client).Select(kind => FollowAsync(kind, mailbox, gateway.Listing, stop.Token)));

        var reading = mailbox.ReadAllAsync(stop.Token).GetAsyncEnumerator(stop.Token);
        try
        {
            while (true)
            {
                var next = reading.MoveNextAsync().AsTask();
                if (await Task.WhenAny(next, following).ConfigureAwait(false) == following && !next.IsCompleted && mailbox.Waiting == 0)
                {
                    // What was told before the end has been read; the waiting read is let go.
                    await stop.CancelAsync().ConfigureAwait(false);
                    await next.ContinueWith(static _ => { }, TaskScheduler.Default).ConfigureAwait(false);
                    yield break;
                }

                if (!await next.ConfigureAwait(false))
                {
                    yield break;
                }

                yield return reading.Current;
            }
        }
        finally
        {
            await stop.CancelAsync().ConfigureAwait(false);
            await reading.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>The kinds a timeline observes, cluster-wide.</summary>
    private static IReadOnlyList<ObservedKind> KindsOf(IKubernetes client) =>
    [
        ObservedKind.Of<V1PodList, V1Pod>("pods",
            (from, limit, token) => client.CoreV1.ListPodForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.CoreV1.WatchListPodForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ObservedKind.Of<V1DeploymentList, V1Deployment>("deployments",
            (from, limit, token) => client.AppsV1.ListDeploymentForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.AppsV1.WatchListDeploymentForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ObservedKind.Of<V1StatefulSetList, V1StatefulSet>("statefulsets",
            (from, limit, token) => client.AppsV1.ListStatefulSetForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.AppsV1.WatchListStatefulSetForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ObservedKind.Of<V1DaemonSetList, V1DaemonSet>("daemonsets",
            (from, limit, token) => client.AppsV1.ListDaemonSetForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.AppsV1.WatchListDaemonSetForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ObservedKind.Of<V2HorizontalPodAutoscalerList, V2HorizontalPodAutoscaler>("horizontalpodautoscalers",
            (from, limit, token) => client.AutoscalingV2.ListHorizontalPodAutoscalerForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.AutoscalingV2.WatchListHorizontalPodAutoscalerForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ObservedKind.Of<V1NodeList, V1Node>("nodes",
            (from, limit, token) => client.CoreV1.ListNodeAsync(continueParameter: from, limit: limit, cancellationToken: token),
            (version, failed, token) => client.CoreV1.WatchListNodeAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token),
            ObservedStates.Of),
        ClusterEvents.Of(client),
    ];

    /// <summary>
    /// Lists a kind as the baseline, then tells each change; a watch that expired lists again.
    /// Returns when the kind's stream is lost; a kind the cluster will not list is left out.
    /// </summary>
    private static async Task FollowAsync(ObservedKind kind, ObservationMailbox mailbox, ListingLimits limits, CancellationToken token)
    {
        var baseline = true;
        while (!token.IsCancellationRequested)
        {
            string? version = null;
            try
            {
                string? from = null;
                var listed = 0;
                do
                {
                    var page = await kind.List(from, limits.PageSize, token).ConfigureAwait(false);
                    foreach (var state in page.States)
                    {
                        mailbox.Tell(new TimelineObservation { State = state, Baseline = baseline });
                    }

                    version ??= page.Version;
                    from = page.Continue;
                    listed += page.States.Count;
                }
                while (from is not null && listed < limits.Cap);
            }
            catch (HttpOperationException refused) when (refused.Response.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            {
                // Not this credential's to see: the other kinds go on without it.
                await Task.Delay(Timeout.Infinite, token).ConfigureAwait(false);
                return;
            }
            catch (Exception lost) when (!token.IsCancellationRequested && lost is HttpOperationException or HttpRequestException or IOException)
            {
                return;
            }

            baseline = false;
            while (true)
            {
                Exception? failed = null;
                try
                {
                    await foreach (var (type, state, at) in kind.Watch(version, error => failed = error, token).ConfigureAwait(false))
                    {
                        version = at ?? version;
                        // A bookmark moves the version on and says nothing of a resource.
                        if (state is not null)
                        {
                            mailbox.Tell(new TimelineObservation { State = state, Gone = type == WatchEventType.Deleted });
                        }
                    }
                }
                catch (HttpOperationException expired) when (expired.Response.StatusCode == HttpStatusCode.Gone)
                {
                    failed = new KubernetesException(new V1Status { Code = 410 });
                }
                catch (Exception lost) when (!token.IsCancellationRequested && lost is HttpOperationException or HttpRequestException or IOException)
                {
                    return;
                }

                // An expired version is listed again; the server closing a quiet watch is watched
                // again from where it stood; anything else ends the stream.
                if (failed is KubernetesException { Status.Code: 410 })
                {
                    break;
                }

                if (failed is not null || token.IsCancellationRequested)
                {
                    return;
                }
            }
        }
    }
}
