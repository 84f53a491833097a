/*
 * Evaluates domain analysis rules directly on hand-built ClusterInspection values at a fixed time.
 * The pod rules cover crash loops and recent OOM kills. The workload rules cover unavailability,
 * missing requests, mutable image tags and replicas that share one node. Pod and Deployment build
 * the defaults, and each case changes only the fields that matter.
 */
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Analysis.Rules;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Domain.Tests;

public sealed class AnalysisRuleTests
{
    static readonly DateTimeOffset Now = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Pods are running and a day old, with one container.
    /// </summary>
    static PodInspection Pod(string name, ContainerInspection container) =>
        new() { Namespace = "web", Name = name, CreatedAt = Now.AddDays(-1), Phase = "Running", Containers = [container] };

    /// <summary>
    /// Deployments were created an hour ago, in the web namespace unless one is given.
    /// </summary>
    static WorkloadInspection Deployment(string name, int desired, int ready, string ns = "web") => new()
    {
        Kind = "Deployment", Namespace = ns, Name = name, CreatedAt = Now.AddHours(-1), Desired = desired, Ready = ready,
    };

    [Fact]
    public void Pod_rules_read_waiting_reasons_and_recent_oom_kills()
    {
        var inspection = new ClusterInspection
        {
            Pods =
            [
                Pod("loop", new() { Name = "c", WaitingReason = "CrashLoopBackOff", Restarts = 7, LastEnd = new() { Reason = "Error", ExitCode = 1, At = Now } }),
                Pod("oom-limited", new() { Name = "c", MemoryLimited = true, LastEnd = new() { Reason = "Error", ExitCode = 137, At = Now.AddHours(-1) } }),
                Pod("oom-unlimited", new() { Name = "c", LastEnd = new() { Reason = "Error", ExitCode = 137, At = Now.AddHours(-1) } }),
                Pod("oom-old", new() { Name = "c", LastEnd = new() { Reason = "OOMKilled", At = Now.AddHours(-25) } }),
            ],
        };

        var loop = Assert.Single(new PodCrashLoopRule().Evaluate(inspection, Now));
        // The finding carries the restart count, 7, and the last end reason as its detail.
        Assert.Equal(("loop", 7, "Error"), (loop.Resource.Name, loop.Count!.Value, loop.Detail));
        Assert.Equal(["oom-limited"], new PodOomKilledRule().Evaluate(inspection, Now).Select(finding => finding.Resource.Name));
    }

    [Fact]
    public void Workload_rules_judge_availability_requests_tags_and_spread()
    {
        // Only 1 of 3 replicas is ready. The rollout was last updated 11 minutes ago for stalled
        // and 2 minutes ago for rolling.
        var stalled = Deployment("stalled", 3, 1) with { Rollout = new() { Type = "Progressing", Status = "True", UpdatedAt = Now.AddMinutes(-11) } };
        var rolling = Deployment("rolling", 3, 1) with { Rollout = new() { Type = "Progressing", Status = "True", UpdatedAt = Now.AddMinutes(-2) } };
        // In kube-system, with a latest tag and no requests, yet none of the rules below report
        // it.
        var system = Deployment("dns", 2, 2, "kube-system") with
        {
            Template = new() { Containers = [new() { Name = "dns", Image = "dns:latest" }] },
        };
        var app = Deployment("app", 2, 2) with
        {
            ReadyNodes = ["n1", "n1"],
            Template = new()
            {
                Containers =
                [
                    new() { Name = "a", Image = "registry:5000/app", Resources = new() { CpuLimit = Cpu.FromMillicores(100) } },
                    new() { Name = "b", Image = "registry:5000/app:1.2", Resources = new() { CpuRequest = Cpu.FromMillicores(100), MemoryRequest = Memory.FromBytes(1) } },
                    new() { Name = "c", Image = "app@sha256:abc" },
                ],
            },
        };
        var inspection = new ClusterInspection
        {
            Workloads = [stalled, rolling, system, app],
            Nodes = [new() { Name = "n1" }, new() { Name = "n2" }],
        };

        // Only the rollout stuck for 11 minutes is unavailable; 2 minutes still counts as
        // progressing.
        Assert.Equal(["stalled"], new WorkloadUnavailableRule().Evaluate(inspection, Now).Select(finding => finding.Resource.Name));
        // Missing requests are named in the detail, joined by a comma.
        Assert.Equal([("a", "memory"), ("c", "cpu,memory")],
            new ContainerNoRequestsRule().Evaluate(inspection, Now).Select(finding => (finding.Container, finding.Detail)));
        Assert.Equal(["a"], new ImageMutableTagRule().Evaluate(inspection, Now).Select(finding => finding.Container));
        var together = Assert.Single(new ReplicasOnOneNodeRule().Evaluate(inspection, Now));
        // The node holding them is reported as Related, with the replica count of 2.
        Assert.Equal(("app", "n1", 2), (together.Resource.Name, together.Related, together.Count!.Value));
    }
}
