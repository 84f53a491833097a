/*
 * Goes through the resource commands: listing a namespace, a watch whose rows are laid out through
 * a ResourceArrangement, reading a manifest and applying edits that can be refused for a field
 * another manager owns or for an older version, deletion with owner propagation, deleting several
 * at once, following an opened manifest, and checking, describing and completing manifest text
 * against the cluster's schema. Most tests create their own ConfigMaps in default under distinct
 * names and delete or change them on the cluster the collection shares.
 */
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Gateway.Tests;

/// <summary>Listing, watching, reading, applying and deleting resources through the gateway.</summary>
[Collection(nameof(TheCluster))]
public sealed class ResourceTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task AListingHoldsTheNamespacesObjectsAndAWatchLaysTheRowsAgainAsTheyAreAddedChangedAndDeleted()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var listed = await program.Dispatcher.QueryAsync(new ListResources { Context = Context, Kind = "Deployments", Namespace = "shop" });
        Assert.Null(listed.Refusal);
        Assert.Contains(listed.Items, item => item.Name == "web" && item.Namespace == "shop");
        // prometheus is a deployment in monitoring, so the listing of shop leaves it out.
        Assert.DoesNotContain(listed.Items, item => item.Name == "prometheus");

        // As a cluster screen's table watches: arranged, filtered and shown.
        var arrangement = new ResourceArrangement(TimeProvider.System);
        arrangement.FilterBy("watched");
        arrangement.Show(true);
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var watch = program.Dispatcher.Stream(new WatchResources { Context = Context, Kind = "ConfigMaps", Namespace = "default", Arrangement = arrangement }, stop.Token).GetAsyncEnumerator(stop.Token);
        // No row matches until the ConfigMap named watched is created.
        Assert.Empty((await NextRowsAsync()).Rows);

        var created = await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "default", Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: watched\ndata:\n  a: b\n" });
        Assert.Null(created.Refusal);
        // The created ConfigMap appears as the single row.
        Assert.Equal("watched", Assert.Single((await NextRowsAsync()).Rows).Item.Name);

        // Apply carries the created identity and no version; the new text adds a second data key.
        var changed = await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = created.Identity!, Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: watched\ndata:\n  a: b\n  c: d\n" });
        Assert.Null(changed.Refusal);
        // With data keys a and c the row now shows 2.
        Assert.Equal(2, Assert.Single((await NextRowsAsync()).Rows).Item.StatusKeys);

        var deleted = await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "ConfigMaps", Namespace = "default", Name = "watched" });
        Assert.Null(deleted.Refusal);
        // Once deleted, the row is gone from the next layout.
        Assert.Empty((await NextRowsAsync()).Rows);

        async Task<ResourceRowsLaid> NextRowsAsync()
        {
            while (await watch.MoveNextAsync())
            {
                // Other kinds of watch events are skipped until rows are laid.
                if (watch.Current is ResourceRowsLaid laid) return laid;
            }

            throw new InvalidOperationException("the watch ended");
        }
    }

    [Fact]
    public async Task AManifestIsReadAndAnEditTakingAnotherManagersFieldConflictsUntilForced()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var read = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "ConfigMaps", Namespace = "shop", Name = "web-config" });
        Assert.Null(read.Refusal);
        Assert.Contains("LOG_LEVEL: info", read.Yaml);

        var identity = new ResourceIdentity { ApiVersion = "v1", Kind = "ConfigMap", Namespace = "shop", Name = "web-config" };
        var edited = read.Yaml!.Replace("LOG_LEVEL: info", "LOG_LEVEL: debug");
        // The LOG_LEVEL field is owned by kubectl-client-side-apply, so the apply is refused as a
        // conflict naming that manager and field.
        var refused = await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = identity, Yaml = edited, Version = read.Version });
        Assert.Equal(ResourceApplyRefusalKind.Conflict, refused.Refusal?.Kind);
        Assert.Contains(refused.Refusal!.Conflicts, conflict => conflict.Field.Contains("LOG_LEVEL") && conflict.Manager == "kubectl-client-side-apply");

        // Forcing the same edit at the same version takes the field over and succeeds.
        var forced = await program.Dispatcher.SendAsync(new ForceApplyResourceManifest { Context = Context, Resource = identity, Yaml = edited, Version = read.Version });
        Assert.Null(forced.Refusal);
        // A successful change moves the version on, so the forced version differs from the one
        // read.
        Assert.NotEqual(read.Version, forced.Version);
        var again = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "ConfigMaps", Namespace = "shop", Name = "web-config" });
        // Reading again returns the version the force produced, so the stored object is the forced
        // one.
        Assert.Equal(forced.Version, again.Version);
        Assert.Contains("LOG_LEVEL: debug", again.Yaml);
    }

    [Fact]
    public async Task DeletingAnOwnerOrphansOrTakesItsDependentsAsThePropagationSays()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // Orphan deletes the CronJob but leaves its Job, which is still listed afterwards.
        Assert.Null((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "CronJobs", Namespace = "shop", Name = "report", Propagation = DeletionPropagation.Orphan })).Refusal);
        Assert.Contains((await NamesAsync("Jobs")), name => name == "report-29435640");

        // Foreground deletes the Job together with its pod, so the pod is no longer listed once
        // the call has returned.
        Assert.Null((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Jobs", Namespace = "shop", Name = "report-29435640", Propagation = DeletionPropagation.Foreground })).Refusal);
        Assert.DoesNotContain("report-29435640-z8x2c", await NamesAsync("Pods"));
        // Deleting the Job again reports AlreadyGone instead of a refusal.
        Assert.True((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Jobs", Namespace = "shop", Name = "report-29435640" })).AlreadyGone);

        async Task<IEnumerable<string>> NamesAsync(string kind) =>
            (await program.Dispatcher.QueryAsync(new ListResources { Context = Context, Kind = kind, Namespace = "shop" })).Items.Select(item => item.Name);
    }

    [Fact]
    public async Task AnApplyAtAnOlderVersionIsRefusedAsChangedUntilOverwritten()
    {
        await using var program = await TheProgram.ConnectedAsync();
        // created.Version is the version at creation; the apply on the next line, sent without a
        // version, moves the object past it.
        var created = await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "default", Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: moved\ndata:\n  a: b\n" });
        await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = created.Identity!, Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: moved\ndata:\n  a: c\n" });

        var edit = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: moved\ndata:\n  a: d\n";
        // Applying at the creation's version is now refused as Changed because the object moved on
        // since then.
        Assert.Equal(ResourceApplyRefusalKind.Changed, (await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = created.Identity!, Yaml = edit, Version = created.Version })).Refusal?.Kind);
        // Overwrite carries no version and replaces the object anyway.
        Assert.Null((await program.Dispatcher.SendAsync(new OverwriteResourceManifest { Context = Context, Resource = created.Identity!, Yaml = edit })).Refusal);
        Assert.Contains("a: d", (await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "ConfigMaps", Namespace = "default", Name = "moved" })).Yaml);
    }

    [Fact]
    public async Task SeveralResourcesAreDeletedTogether()
    {
        await using var program = await TheProgram.ConnectedAsync();
        foreach (var name in new[] { "gone-a", "gone-b" })
            await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "default", Yaml = $"apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: {name}\n" });

        // GracePeriodSeconds 0 asks for deletion without waiting; one outcome comes back for each
        // named resource, so 2 here.
        var deleted = await program.Dispatcher.SendAsync(new DeleteResources { Context = Context, Kind = "ConfigMaps", GracePeriodSeconds = 0,
            Resources = [new NamedResource { Namespace = "default", Name = "gone-a" }, new NamedResource { Namespace = "default", Name = "gone-b" }] });
        Assert.All(deleted.Outcomes, outcome => Assert.Null(outcome.Deletion.Refusal));
        Assert.Equal(2, deleted.Outcomes.Count);
        // Neither gone-a nor gone-b is listed afterwards.
        Assert.DoesNotContain((await program.Dispatcher.QueryAsync(new ListResources { Context = Context, Kind = "ConfigMaps", Namespace = "default" })).Items, item => item.Name.StartsWith("gone-"));
    }

    [Fact]
    public async Task AnOpenedManifestFollowsItsChangesAndItsDeletion()
    {
        await using var program = await TheProgram.ConnectedAsync();
        var created = await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "default", Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: followed\ndata:\n  a: b\n" });
        var read = await program.Dispatcher.QueryAsync(new GetResourceManifest { Context = Context, Kind = "ConfigMaps", Namespace = "default", Name = "followed" });
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // The watch starts from the text and version just read, so only later changes are
        // reported.
        await using var follow = program.Dispatcher.Stream(new WatchResourceManifest { Context = Context, Kind = "ConfigMaps", Namespace = "default", Name = "followed", Yaml = read.Yaml!, Version = read.Version }, stop.Token).GetAsyncEnumerator(stop.Token);

        await program.Dispatcher.SendAsync(new ApplyResourceManifest { Context = Context, Resource = created.Identity!, Yaml = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: followed\ndata:\n  a: c\n" });
        // The change made by the apply arrives as ResourceManifestChanged with the new text.
        Assert.True(await follow.MoveNextAsync());
        Assert.Contains("a: c", Assert.IsType<ResourceManifestChanged>(follow.Current).Yaml);

        await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "ConfigMaps", Namespace = "default", Name = "followed" });
        // The deletion arrives as ResourceManifestDeleted.
        Assert.True(await follow.MoveNextAsync());
        Assert.IsType<ResourceManifestDeleted>(follow.Current);
    }

    [Fact]
    public async Task AManifestIsCheckedDescribedAndCompletedAgainstTheClustersSchema()
    {
        await using var program = await TheProgram.ConnectedAsync();
        const string Yaml = "apiVersion: apps/v1\nkind: Deployment\nmetadata:\n  name: web\nspec:\n  replicas: many\n  pau\n";

        var problems = await program.Dispatcher.QueryAsync(new ValidateResourceManifest { Context = Context, Yaml = Yaml.Replace("  pau\n", "") });
        var described = await program.Dispatcher.QueryAsync(new DescribeManifestField { Context = Context, Yaml = Yaml, Line = 6, Column = 4 });
        var completed = await program.Dispatcher.QueryAsync(new CompleteManifestField { Context = Context, Yaml = Yaml, Line = 7, Column = 6 });

        Assert.Contains(problems!, problem => problem.Line == 6);
        Assert.Contains("desired pods", described!.Description);
        Assert.Contains(completed!.Options, option => option.Text == "paused");
    }
}
