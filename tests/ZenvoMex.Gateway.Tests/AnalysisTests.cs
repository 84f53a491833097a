/*
 * Runs the cluster analysis end to end through the program's dispatcher against the shared
 * cluster. It sets the autoscaler and a failed job, polls the analysis until the job's finding
 * appears, and checks a set of expected findings. It then ignores one finding, removes the job and
 * starts the program again on the same folder, which holds what the program stores between runs,
 * to confirm that the ignore was kept. The folder is deleted at the end.
 */
using ZenvoMex.Application.Analysis;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Analysis;

namespace ZenvoMex.Gateway.Tests;

/// <summary>The problems tool window: the cluster analysed, and a finding ignored for good.</summary>
[Collection(nameof(TheCluster))]
public sealed class AnalysisTests(TheCluster cluster)
{
    private const string Context = TheCluster.Context;

    [Fact]
    public async Task TheAnalysisFindsTheRuleBreakersAndAnIgnoredFindingStaysIgnoredAfterARestart()
    {
        // Both program instances use this one folder, so the second sees what the first stored.
        var folder = Directory.CreateTempSubdirectory("gateway-app-").FullName;
        await using (var program = await TheProgram.ConnectedAsync(folder))
        {
            // Other tests change the autoscaler and delete the stand-in's failed job: the autoscaler is set as it starts, and a job fails here.
            await program.Dispatcher.SendAsync(new ScaleAutoscaler { Context = Context, Namespace = "shop", Name = "web", Least = 1, Most = 2 });
            // A Job with restartPolicy Never and a tagged image.
            var job = "apiVersion: batch/v1\nkind: Job\nmetadata:\n  name: nightly\nspec:\n  template:\n    spec:\n      restartPolicy: Never\n      containers:\n      - name: nightly\n        image: registry.example.test/shop/nightly:1.0.0\n";
            // A null refusal means the job was created.
            Assert.Null((await program.Dispatcher.SendAsync(new CreateResourceFromManifest { Context = Context, Namespace = "shop", Yaml = job })).Refusal);
            // The job's status is written directly as failed with BackoffLimitExceeded, which the
            // job-failed rule reports.
            await cluster.SetStatusAsync("/apis/batch/v1/namespaces/shop/jobs/nightly", """{"failed":3,"conditions":[{"type":"Failed","status":"True","reason":"BackoffLimitExceeded","lastTransitionTime":"2026-01-01T00:00:00Z"}]}""");
            // The analysis reads the cluster as the program keeps it, which follows the changes a moment later.
            var findings = await FindingsAsync(program, "job-failed Job/nightly BackoffLimitExceeded");
            // Each finding is compared as its rule, Kind/name and detail text, the form
            // FindingsAsync builds.
            Assert.Contains("container-no-readiness Deployment/api api", findings);
            Assert.Contains("container-no-requests Deployment/api api", findings);
            Assert.Contains("image-mutable-tag Deployment/api api", findings);
            Assert.Contains("node-pressure Node/node-b MemoryPressure", findings);
            Assert.Contains("hpa-at-maximum HorizontalPodAutoscaler/web ", findings);
            Assert.Contains("ingress-missing-service Ingress/shop admin:80", findings);
            // The web deployment has no readiness finding in any form, since the check matches
            // only the start of the text.
            Assert.DoesNotContain(findings, finding => finding.StartsWith("container-no-readiness Deployment/web", StringComparison.Ordinal));

            await program.Dispatcher.SendAsync(new IgnoreFinding { Context = Context, Rule = "image-mutable-tag", Kind = "Deployment", Namespace = "shop", Name = "api" });
            // An ignored finding is still listed, with Ignored set.
            Assert.NotNull(MutableTagOf(await program.Dispatcher.QueryAsync(new AnalyzeCluster { Context = Context })).Ignored);
            // Deletes the job created above.
            Assert.Null((await program.Dispatcher.SendAsync(new DeleteResource { Context = Context, Kind = "Jobs", Namespace = "shop", Name = "nightly" })).Refusal);
        }

        await using (var restarted = await TheProgram.ConnectedAsync(folder))
        {
            var analysis = await restarted.Dispatcher.QueryAsync(new AnalyzeCluster { Context = Context });
            Assert.Equal("image-mutable-tag", MutableTagOf(analysis).Ignored?.Rule);
            // Exactly one finding is counted as ignored after the restart.
            Assert.Equal(1, analysis.IgnoredCount);
        }

        Directory.Delete(folder, recursive: true);

        // Asks for a fresh analysis up to 51 times, 200 ms apart, about ten seconds in all; it
        // returns the last list even if the awaited finding never showed, so the assertions report
        // what was found.
        static async Task<List<string>> FindingsAsync(TheProgram program, string awaited)
        {
            for (var tries = 0; ; tries++)
            {
                // The detail falls back from container to part to detail, and an empty one leaves
                // a trailing space, as in the autoscaler finding.
                var findings = (await program.Dispatcher.QueryAsync(new AnalyzeCluster { Context = Context, Again = true })).Findings
                    .Select(finding => $"{finding.Rule} {finding.Kind}/{finding.Name} {finding.Container ?? finding.Part ?? finding.Detail}").ToList();
                if (findings.Contains(awaited) || tries == 50) return findings;
                await Task.Delay(200);
            }
        }

        // Single fails unless exactly one image-mutable-tag finding names api.
        static FindingView MutableTagOf(ClusterAnalysisView analysis) => analysis.Findings.Single(finding => finding.Rule == "image-mutable-tag" && finding.Name == "api");
    }
}
