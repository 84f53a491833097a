using k8s;
using k8s.Autorest;
using k8s.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvoMex.Domain.Timeline;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>The cluster's events, by whichever family the server speaks — one reader and one page shape whichever, since the difference between them is the wire and stops there.</summary>
internal static class ClusterEvents
{
    public static ObservedKind Of(IKubernetes client)
    {
        System.ArgumentNullException.ThrowIfNull(client);

        // Shared by List and Watch of this one kind, and never set back to true, so after one
        // refusal every later list and watch uses the older family.
        var grouped = true;

        return new ObservedKind
        {
            Name = "events",
            List = async (from, limit, token) =>
            {
                // A watch takes whichever family this flag holds when it starts, so the first page
                // should be listed before watching to let a refusal switch both.
                if (grouped)
                {
                    try
                    {
                        return ObservedKind.PageOf<Eventsv1EventList, Eventsv1Event>(
                            await client.EventsV1.ListEventForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token).ConfigureAwait(false),
                            ObservedStates.Of);
                    }
                    catch (HttpOperationException failure) when (failure.Response.StatusCode is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound && from is null)
                    {
                        // The server turned this family away: only on a first page, so a walk already under way is never continued with the other family.
                        grouped = false;
                    }
                }

                // Reached either when the newer family was refused earlier or when this call's
                // first page was just refused.
                return ObservedKind.PageOf<Corev1EventList, Corev1Event>(
                    await client.CoreV1.ListEventForAllNamespacesAsync(continueParameter: from, limit: limit, cancellationToken: token).ConfigureAwait(false),
                    ObservedStates.Of);
            },
            Watch = (version, failed, token) => grouped
                ? ObservedKind.Read(client.EventsV1.WatchListEventForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token), ObservedStates.Of, token)
                : ObservedKind.Read(client.CoreV1.WatchListEventForAllNamespacesAsync(allowWatchBookmarks: true, resourceVersion: version, onError: failed, cancellationToken: token), ObservedStates.Of, token)
        };
    }
}
