/*
 * Tests ResourceStatus.Of, which maps a snapshot of each resource kind to a health and a status
 * text. The table pairs each snapshot with the result it expects and shows the order of
 * precedence: a failing container reason or a termination decides before the pod's phase does.
 * Network policies and endpoints also report counts and directions, and a bare metadata snapshot
 * is refused.
 */
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Domain.Tests;

public sealed class ResourceStatusTests
{
    static readonly DateTimeOffset Created = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    static PodSnapshot Pod(string phase, params ContainerSnapshot[] containers) =>
        new() { Name = "p", CreatedAt = Created, Phase = phase, Containers = containers };

    [Fact]
    public void Status_reads_each_kind_with_a_failing_container_and_termination_first()
    {
        // A pod with one of two containers ready is progressing; a last termination reason makes a
        // ready pod fail; a waiting reason wins over Pending; a deadline overrides 3/3 ready; a
        // job both complete and failed is healthy; suspension makes a cron job neutral; an
        // unschedulable ready node is progressing.
        var cases = new (ResourceSnapshot Snapshot, ResourceHealth Health, string? Text)[]
        {
            (Pod("Running", new ContainerSnapshot { Name = "a", Ready = true }, new ContainerSnapshot { Name = "b" }), ResourceHealth.Progressing, "Running 1/2"),
            (Pod("Running", new ContainerSnapshot { Name = "a", Ready = true, LastTerminationReason = "OOMKilled" }), ResourceHealth.Failing, "OOMKilled"),
            (Pod("Pending", new ContainerSnapshot { Name = "a", WaitingReason = "ImagePullBackOff" }), ResourceHealth.Failing, "ImagePullBackOff"),
            (Pod("Running") with { IsTerminating = true }, ResourceHealth.Progressing, "Terminating"),
            (Pod("Succeeded"), ResourceHealth.Healthy, "Completed"),
            (new WorkloadSnapshot { Name = "w", CreatedAt = Created, Ready = 3, Desired = 3, ProgressDeadlineExceeded = true }, ResourceHealth.Failing, "3/3"),
            (new JobSnapshot { Name = "j", CreatedAt = Created, Complete = true, Failed = true }, ResourceHealth.Healthy, "Complete"),
            (new CronJobSnapshot { Name = "c", CreatedAt = Created, Schedule = "* * * * *", Suspended = true }, ResourceHealth.Neutral, "Suspended"),
            (new NodeSnapshot { Name = "n", CreatedAt = Created, Ready = true, Unschedulable = true }, ResourceHealth.Progressing, "Ready, SchedulingDisabled"),
            (new CustomSnapshot { Name = "x", CreatedAt = Created, Ready = "False", ReadyReason = "Broken" }, ResourceHealth.Failing, "Broken"),
            (new EventSnapshot { Name = "e", CreatedAt = Created, Type = "Warning", Reason = "BackOff", ObjectKind = "Pod", ObjectName = "p" }, ResourceHealth.Warning, "BackOff: Pod/p"),
        };

        // Health and text are compared together as one tuple, so a failure names both.
        Assert.All(cases, each => Assert.Equal((each.Health, each.Text), (ResourceStatus.Of(each.Snapshot).Health, ResourceStatus.Of(each.Snapshot).Text)));
        // Both direction flags combine into one value, and the count is the number of rules.
        var policy = ResourceStatus.Of(new NetworkPolicySnapshot { Name = "np", CreatedAt = Created, Ingress = true, Egress = true, Rules = 2 });
        Assert.Equal((PolicyDirections.Ingress | PolicyDirections.Egress, 2), (policy.Directions!.Value, policy.Count!.Value));
        // Endpoints with no addresses still give a count, which is 0.
        Assert.Equal(0, ResourceStatus.Of(new EndpointsSnapshot { Name = "ep", CreatedAt = Created }).Count!.Value);
        // A snapshot of this kind has no status reading, so it throws.
        Assert.Throws<ArgumentException>(() => ResourceStatus.Of(new MetadataSnapshot { Name = "m", CreatedAt = Created }));
    }
}
