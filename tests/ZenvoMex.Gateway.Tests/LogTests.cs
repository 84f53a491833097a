/*
 * Drives the logs tool window. A deployment's log merges the lines of its pods, and a pod created
 * with the deployment's label joins the log while deleting it makes it leave; NextAsync skips
 * every event until one of the wanted type passes the check, so lines from other pods arriving in
 * between do not matter. A pod's containers are listed with their state and last run, and the
 * previous run's log is saved through SaveDialog, which writes to a chosen path.
 */
using Jalronor.Sdk.Desktop.Files;
using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Logs;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The logs tool window: a workload's pods merged, a pod's containers, a log saved to a file.</summary>
[Collection(nameof(TheCluster))]
public sealed class LogTests
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task AWorkloadsLogMergesItsPodsAndAPodWithItsLabelsJoinsAndLeaves()
    {
        await using var program = await TheProgram.ConnectedAsync();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // Kind is written in the plural, as the resource lists name their kinds.
        await using var log = program.Dispatcher.Stream(new FollowWorkloadLog { Context = Context, Kind = "Deployments", Namespace = "shop", Name = "web" }, stop.Token).GetAsyncEnumerator(stop.Token);
        await NextAsync<WorkloadLogLine>(line => line.Pod == "web-6d8f7c9b5-x2k9p" && line.Text == "GET /products 200 12ms");

        // The only link to the web deployment is the label app: web; the pod's name does not
        // follow the deployment's pod names.
        var pod = "apiVersion: v1\nkind: Pod\nmetadata:\n  name: web-joined\n  labels:\n    app: web\nspec:\n  containers:\n  - name: web\n    image: registry.example.test/shop/web:1.4.2\n";
        // Creating the labelled pod is what produces the WorkloadPodJoined event awaited next.
        Assert.Null((await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "shop", Yaml = pod })).Refusal);
        await NextAsync<WorkloadPodJoined>(joined => joined.Pod == "web-joined");
        // Deleting the pod is what produces WorkloadPodLeft.
        Assert.Null((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Pods", Namespace = "shop", Name = "web-joined" })).Refusal);
        await NextAsync<WorkloadPodLeft>(left => left.Pod == "web-joined");

        async Task NextAsync<T>(Func<T, bool> wanted) where T : WorkloadLogEvent
        {
            // MoveNextAsync returns false once the stream ends; falling out of the loop means the
            // wanted event never came.
            while (await log.MoveNextAsync())
            {
                if (log.Current is T each && wanted(each)) return;
            }

            throw new InvalidOperationException("the log ended");
        }
    }

    [Fact]
    public async Task APodsContainersShowTheirStateAndLastRunAndItsLogIsSavedWhereTheUserPicks()
    {
        var saved = Path.Combine(Directory.CreateTempSubdirectory("gateway-log-").FullName, "picked.log");
        // SaveDialog stands in for the file dialogs, so the save goes to the path picked here
        // without anyone answering a dialog.
        await using var program = await TheProgram.ConnectedAsync(files: new SaveDialog(saved));

        var api = Assert.Single((await program.Dispatcher.QueryAsync(new ListPodContainers { Context = Context, Namespace = "shop", Pod = "api-7f9d8c6b4-h5j2n" })).Containers);
        // The single container is waiting after 7 restarts, and its last run ended with reason
        // Error and exit code 1.
        Assert.Equal(("api", PodContainerState.Waiting, 7, "Error", 1), (api.Name, api.State, api.Restarts, api.Previous?.Reason, api.Previous?.ExitCode));

        // Previous = true asks for the log of that last run, the one that ended with the error.
        var download = await program.Dispatcher.SendAsync(new DownloadPodLog { Context = Context, Namespace = "shop", Pod = "api-7f9d8c6b4-h5j2n", Container = "api", Previous = true });
        Assert.Equal((saved, null), (download.Path, download.Refusal));
        // The third line of the saved file is the one the run ended on, as the previous log in
        // PodTests also shows.
        Assert.Equal("panic: missing DATABASE_URL", File.ReadAllLines(saved)[2]);
        // The temporary folder made for the file is removed with the file in it.
        Directory.Delete(Path.GetDirectoryName(saved)!, recursive: true);
    }

    /// <summary>The save dialog as a user answers it: the file is the one picked, whatever name was suggested.</summary>
    private sealed class SaveDialog(string picked) : IFileDialogs
    {
        /// <summary>
        /// These tests only save, so opening throws if it is ever asked.
        /// </summary>
        public Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken) => throw new NotSupportedException();

        public async Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
        {
            // The suggested name starts with the pod name and the container name joined by
            // hyphens; whatever follows is not checked.
            Assert.StartsWith("api-7f9d8c6b4-h5j2n-api-", suggestedName);
            // The write callback fills the file and the stream is disposed before the path is
            // returned, so the file is complete when the test reads it.
            await using (var file = File.Create(picked)) await write(file, cancellationToken);
            return picked;
        }
    }
}
