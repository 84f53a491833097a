/*
 * These tests cover a workload's menu commands through the dispatcher, and each reads the cluster
 * back afterwards to confirm that the change took. They check scaling a StatefulSet, restarting
 * and rolling back Deployments, and setting a HorizontalPodAutoscaler's bounds. They also check
 * pausing and resuming a rollout, and setting a Job's parallelism through the same scale command.
 * The cluster process is shared across the collection, so the changes made here stay in place for
 * the tests that run after.
 */
using ZenvoMex.Application.Resources;

namespace ZenvoMex.Gateway.Tests;

/// <summary>What a workload's menu does: scale, restart, roll back, and an autoscaler's bounds.</summary>
[Collection(nameof(TheCluster))]
public sealed class WorkloadTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task ScalingSetsTheDeclaredReplicasThatAreReadBack()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // One query object serves both reads, before and after the scale.
        var db = new GetWorkloadReplicas { Context = Context, Kind = "StatefulSets", Namespace = "shop", Name = "db" };
        Assert.Equal(1, (await program.Dispatcher.QueryAsync(db)).Replicas);

        var scaled = await program.Dispatcher.SendAsync(new ScaleWorkload { Context = Context, Kind = db.Kind, Namespace = db.Namespace, Name = db.Name, Replicas = 3 });
        // The command reports the new count itself, and a null refusal means the cluster accepted
        // it.
        Assert.Equal((3, null), (scaled.Replicas, scaled.Refusal));
        Assert.Equal(3, (await program.Dispatcher.QueryAsync(db)).Replicas);
    }

    [Fact]
    public async Task ARestartStampsThePodTemplate()
    {
        await using var program = await TheProgram.ConnectedAsync();
        Assert.Null((await program.Dispatcher.SendAsync(new RestartWorkload { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "api" })).Refusal);

        var manifest = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "api" });
        // A restart is seen as the restartedAt annotation that the restart command stamps into the
        // pod template.
        Assert.Contains("kubectl.kubernetes.io/restartedAt", manifest.Yaml);
    }

    [Fact]
    public async Task ARollbackPutsAnEarlierRevisionsTemplateBackAndTheCurrentOneIsRefused()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var revisions = await program.Dispatcher.QueryAsync(new ListWorkloadRevisions { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "web" });
        // Revisions are sorted by number before comparison; each has a single image, and only
        // revision 2 is current.
        Assert.Equal([(1L, "registry.example.test/shop/web:1.4.1", false), (2L, "registry.example.test/shop/web:1.4.2", true)],
            revisions.Revisions.OrderBy(each => each.Number).Select(each => (each.Number, each.Images.Single(), each.Current)));

        var back = new RollBackWorkload { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "web", Revision = 2 };
        // Revision 2 is the current one, so rolling back to it is refused.
        Assert.NotNull((await program.Dispatcher.SendAsync(back)).Refusal);
        // The with expression copies the command and changes only the revision, so the rollback to
        // revision 1 goes through.
        Assert.Null((await program.Dispatcher.SendAsync(back with { Revision = 1 })).Refusal);

        var manifest = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "web" });
        // The manifest now carries revision 1's image, which shows that its template was put back.
        Assert.Contains("image: registry.example.test/shop/web:1.4.1", manifest.Yaml);
    }

    [Fact]
    public async Task AnAutoscalersBoundsAreReadAndSet()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var web = new GetAutoscalerBounds { Context = Context, Namespace = "shop", Name = "web" };
        var before = await program.Dispatcher.QueryAsync(web);
        // Least and Most are the autoscaler's lower and upper replica bounds, and the cluster
        // starts them at 1 and 2.
        Assert.Equal((1, 2), (before.Least, before.Most));

        var set = await program.Dispatcher.SendAsync(new ScaleAutoscaler { Context = Context, Namespace = "shop", Name = "web", Least = 2, Most = 5 });
        Assert.Equal((2, 5, null), (set.Least, set.Most, set.Refusal));
        var read = await program.Dispatcher.QueryAsync(web);
        Assert.Equal((2, 5), (read.Least, read.Most));
    }
    [Fact]
    public async Task APausedRolloutIsListedPausedUntilResumedAndAJobsParallelismIsSet()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // This local function reads the paused flag from the listing of Deployments, not from the
        // single resource.
        async Task<bool> PausedAsync() => (await program.Dispatcher.QueryAsync(new ListResources { Context = Context, Kind = "Deployments", Namespace = "shop" })).Items.Single(item => item.Name == "api").StatusPaused;
        Assert.Null((await program.Dispatcher.SendAsync(new PauseRollout { Context = Context, Namespace = "shop", Name = "api" })).Refusal);
        Assert.True(await PausedAsync());
        Assert.Null((await program.Dispatcher.SendAsync(new ResumeRollout { Context = Context, Namespace = "shop", Name = "api" })).Refusal);
        Assert.False(await PausedAsync());

        // The creation result is not asserted; the parallelism query that follows confirms the Job
        // exists.
        await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "default", Yaml = "apiVersion: batch/v1\nkind: Job\nmetadata:\n  name: wide\nspec:\n  parallelism: 1\n" });
        var wide = new GetWorkloadReplicas { Context = Context, Kind = "Jobs", Namespace = "default", Name = "wide" };
        // For a Job, the replica count is read from its parallelism, which starts at 1.
        Assert.Equal(1, (await program.Dispatcher.QueryAsync(wide)).Replicas);
        // Scaling a Job sets its parallelism, so the returned count and the re-read must both be
        // 3.
        Assert.Equal(3, (await program.Dispatcher.SendAsync(new ScaleWorkload { Context = Context, Kind = "Jobs", Namespace = "default", Name = "wide", Replicas = 3 })).Replicas);
        Assert.Equal(3, (await program.Dispatcher.QueryAsync(wide)).Replicas);
    }
}
