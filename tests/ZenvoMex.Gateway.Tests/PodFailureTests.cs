/*
 * Watches pod failures in namespace shop while a pod is created and its status is written twice on
 * the cluster. A running, ready status must produce no notice; a status waiting in
 * CrashLoopBackOff must produce one notice naming the pod, its container and the reason. The first
 * MoveNextAsync is started before the pod exists and is left pending, so the same call is the one
 * that completes with the failure.
 */
using ZenvoMex.Application.Resources;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The notice of a pod failing: a container that falls into a crash loop is told once, with its reason.</summary>
[Collection(nameof(TheCluster))]
public sealed class PodFailureTests(TheCluster cluster)
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task APodWhoseContainerStartsCrashLoopingIsToldWithItsContainerAndReason()
    {
        await using var program = await TheProgram.ConnectedAsync();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var failures = program.Dispatcher.Stream(new WatchPodFailures { Context = Context, Namespace = "shop" }, stop.Token).GetAsyncEnumerator(stop.Token);
        // Started here and awaited only at the end, so it stays pending across both status
        // changes.
        var next = failures.MoveNextAsync().AsTask();

        var pod = "apiVersion: v1\nkind: Pod\nmetadata:\n  name: crasher\nspec:\n  containers:\n  - name: worker\n    image: registry.example.test/shop/worker:1.0.0\n";
        Assert.Null((await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "shop", Yaml = pod })).Refusal);
        // Writes the pod's status on the cluster directly: phase Running, the container ready with
        // no restarts.
        await cluster.SetStatusAsync("/api/v1/namespaces/shop/pods/crasher", """{"phase":"Running","containerStatuses":[{"name":"worker","ready":true,"restartCount":0,"state":{"running":{"startedAt":"2026-01-01T00:00:00Z"}}}]}""");
        await Task.Delay(1000);
        // WhenAny hands back the delay when nothing came within half a second, so a result other
        // than next proves the healthy status produced no notice.
        Assert.NotSame(next, await Task.WhenAny(next, Task.Delay(500)));
        // One restart, the container waiting in CrashLoopBackOff and its last run terminated with
        // exit code 1.
        await cluster.SetStatusAsync("/api/v1/namespaces/shop/pods/crasher", """{"phase":"Running","containerStatuses":[{"name":"worker","ready":false,"restartCount":1,"state":{"waiting":{"reason":"CrashLoopBackOff"}},"lastState":{"terminated":{"exitCode":1,"reason":"Error"}}}]}""");

        // The crash loop completes the pending move with true.
        Assert.True(await next);
        Assert.Equal(("crasher", "worker", "CrashLoopBackOff"), (failures.Current.Pod, failures.Current.Container, failures.Current.Reason));
        // The pod is deleted so it does not stay on the cluster the collection shares.
        await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Pods", Namespace = "shop", Name = "crasher" });
    }
}
