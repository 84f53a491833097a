namespace ZenvoMex.Domain.Metrics;

/// <summary>A workload a pod of the cluster runs: the kind, the namespace and the name.</summary>
public sealed record WorkloadReference
{
    /// <summary>
    /// These are the workload kinds as text; Kind takes any string, so these constants only serve
    /// as the usual values.
    /// </summary>
    public const string Deployment = "Deployment";
    public const string StatefulSet = "StatefulSet";
    public const string DaemonSet = "DaemonSet";
    public const string ReplicaSet = "ReplicaSet";
    public const string Job = "Job";
    public const string CronJob = "CronJob";
    public const string Pod = "Pod";

    /// <summary>What a pod of no workload runs as: itself.</summary>
    public static WorkloadReference OfPod(string @namespace, string name) =>
        new() { Kind = Pod, Namespace = @namespace, Name = name };

    public required string Kind { get; init; }
    public required string Namespace { get; init; }
    public required string Name { get; init; }
}
