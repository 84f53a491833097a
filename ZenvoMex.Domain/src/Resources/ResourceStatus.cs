using System.Globalization;


namespace ZenvoMex.Domain.Resources;


/// <summary>
/// What a resource's list row says of it, and how healthy it is. What it is made of depends on the kind of the
/// <see cref="ResourceSnapshot"/>:
/// <para>
///   A Pod's is its phase with its ready containers, unless one of its containers is failing, which is said instead.
/// </para>
/// <para>
///   A Workload's is its ready replicas, failing when its progress deadline was exceeded.
/// </para>
/// <para>
///   A Node's is Ready or NotReady, and whether scheduling on it is disabled.
/// </para>
/// <para>
///   A CronJob's is its schedule; an autoscaler's is its replicas and range, a Job's what became of it.
/// </para>
/// </summary>
public sealed record ResourceStatus
{
    /// <summary>
    /// Waiting reasons that make a Pod's line name the reason and read Failing. They are matched
    /// ordinally, so the case must agree exactly. Any other waiting reason leaves the line to the
    /// Pod's phase.
    /// </summary>
    static readonly HashSet<string> Failures = new(StringComparer.Ordinal)
    {
        "CrashLoopBackOff", "ImagePullBackOff", "ErrImagePull", "CreateContainerConfigError",
    };


    /// <summary>How healthy the resource is.</summary>
    public required ResourceHealth Health { get; init; }


    /// <summary>What the status column says, when it says a text.</summary>
    public string? Text { get; init; }


    /// <summary>How many keys a keyed resource holds; <c>null</c> for everything else.</summary>
    public int? Keys { get; init; }


    /// <summary>How much this resource is made of, when it's made of something countable (see <see cref="StatusCount"/>);
    /// <c>null</c> otherwise.</summary>
    public StatusCount? Count { get; init; }


    /// <summary>Which way a NetworkPolicy isolates; <c>null</c> for everything that isn't one.</summary>
    public PolicyDirections? Directions { get; init; }


    /// <summary>Whether a Workload is paused.</summary>
    public bool Paused { get; init; }


    /// <summary>What another thing this resource refers to: a ReplicaSet's owner, an autoscaler's target.</summary>
    public string? Reference { get; init; }


    /// <summary>A resource's status, from the snapshot of it an agent sent.</summary>
    public static ResourceStatus Of(ResourceSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // This is checked before the kind, so a resource being deleted always reads Terminating
        // and Progressing, whatever its kind or state. A terminating snapshot of an unread kind
        // returns here instead of throwing.
        if (snapshot.IsTerminating) return Said(ResourceHealth.Progressing, "Terminating");

        // Each narrower arm stands before the plain arm of its kind. So a Job both Complete and
        // Failed reads Complete, and a NotReady Node never shows SchedulingDisabled. A Workload
        // past its progress deadline reads Failing however many are ready; otherwise 3/3 is
        // Healthy and 2/3 Progressing. Directions sets 1 for ingress and 2 for egress, so both
        // give 3.
        return snapshot switch
        {
            PodSnapshot pod => OfAPod(pod),
            WorkloadSnapshot { Paused: true } => new ResourceStatus { Health = ResourceHealth.Warning, Paused = true },

            WorkloadSnapshot workload => Said(
                workload.ProgressDeadlineExceeded ? ResourceHealth.Failing
                    : workload.Ready == workload.Desired ? ResourceHealth.Healthy : ResourceHealth.Progressing,
                string.Create(CultureInfo.InvariantCulture, $"{workload.Ready}/{workload.Desired}")),

            ReplicaSetSnapshot replicaSet => new ResourceStatus
            {
                Health = replicaSet.Ready == replicaSet.Desired ? ResourceHealth.Healthy : ResourceHealth.Progressing,
                Text = string.Create(CultureInfo.InvariantCulture, $"{replicaSet.Ready}/{replicaSet.Desired}"),
                Reference = replicaSet.Owner,
            },

            AutoscalerSnapshot autoscaler => new ResourceStatus
            {
                Health = autoscaler.ScalingLimited ? ResourceHealth.Warning : ResourceHealth.Healthy,
                Count = new StatusCount { Unit = StatusCountUnit.Replicas, Value = autoscaler.Current, Least = autoscaler.Least, Most = autoscaler.Most },
                Reference = autoscaler.Target,
            },

            JobSnapshot { Complete: true } => Said(ResourceHealth.Healthy, "Complete"),
            JobSnapshot { Failed: true } => Said(ResourceHealth.Failing, "Failed"),
            JobSnapshot => Said(ResourceHealth.Progressing, "Running"),

            CronJobSnapshot { Suspended: true } => Said(ResourceHealth.Neutral, "Suspended"),
            CronJobSnapshot cronJob => Said(ResourceHealth.Healthy, cronJob.Schedule),

            ServiceSnapshot service => Said(ResourceHealth.Neutral, service.Type),

            IngressSnapshot ingress => Said(
                ResourceHealth.Neutral,
                ingress.Hosts.Count > 0 ? string.Join(", ", ingress.Hosts) : "*"),

            EndpointsSnapshot endpoints => Counted(
                endpoints.ReadyAddresses == 0 ? ResourceHealth.Warning : ResourceHealth.Healthy,
                StatusCountUnit.ReadyAddresses, endpoints.ReadyAddresses),

            NetworkPolicySnapshot policy => Counted(ResourceHealth.Neutral, StatusCountUnit.Rules, policy.Rules) with
            {
                Directions = (policy.Ingress ? PolicyDirections.Ingress : PolicyDirections.None) | (policy.Egress ? PolicyDirections.Egress : PolicyDirections.None),
            },

            KeyedSnapshot keyed => new ResourceStatus { Health = ResourceHealth.Neutral, Keys = keyed.Keys },

            // A PersistentVolumeClaim's phase, which is what there is to say of it.
            ClaimSnapshot claim => Said(claim.Phase switch
            {
                "Bound" => ResourceHealth.Healthy,
                "Pending" => ResourceHealth.Progressing,
                "Lost" => ResourceHealth.Failing,
                _ => ResourceHealth.Neutral,
            }, claim.Phase),

            // A PersistentVolume's phase too
            VolumeSnapshot volume => Said(volume.Phase switch
            {
                "Bound" or "Available" => ResourceHealth.Healthy,
                "Failed" => ResourceHealth.Failing,
                _ => ResourceHealth.Neutral,
            }, volume.Phase),

            NodeSnapshot { Ready: false } => Said(ResourceHealth.Failing, "NotReady"),
            NodeSnapshot { Unschedulable: true } => Said(ResourceHealth.Progressing, "Ready, SchedulingDisabled"),
            NodeSnapshot => Said(ResourceHealth.Healthy, "Ready"),

            NamespaceSnapshot ns => Said(ns.Phase switch
            {
                "Active" => ResourceHealth.Healthy,
                "Terminating" => ResourceHealth.Progressing,
                _ => ResourceHealth.Neutral,
            }, ns.Phase),

            EventSnapshot ev => Said(ev.Type == "Warning" ? ResourceHealth.Warning : ResourceHealth.Neutral, $"{ev.Reason}: {ev.ObjectKind}/{ev.ObjectName}"),

            RoleSnapshot role => Counted(ResourceHealth.Neutral, StatusCountUnit.Rules, role.Rules),
            BindingSnapshot binding => Counted(ResourceHealth.Neutral, StatusCountUnit.Subjects, binding.Subjects) with { Text = binding.Role },
            ServiceAccountSnapshot => Said(ResourceHealth.Neutral, "—"),

            CustomSnapshot { Ready: not null } custom => Said(
                custom.Ready == "True" ? ResourceHealth.Healthy
                    : custom.Ready == "False" ? ResourceHealth.Failing
                    : ResourceHealth.Progressing,
                custom.Ready == "True" ? "Ready" : custom.ReadyReason ?? "NotReady"),
            CustomSnapshot custom => Said(ResourceHealth.Progressing, custom.ReadyReason ?? "Unknown"),

            DefinitionSnapshot definition => Said(ResourceHealth.Neutral, definition.Group),

            _ => throw new ArgumentException(
                $"A snapshot of {snapshot.GetType().Name} is of no kind Telnerix reads.", nameof(snapshot)),
        };
    }


    /// <summary>
    /// Containers are scanned in order, and the first failing one decides the line. On one
    /// container, a listed waiting reason is checked before OOMKilled.
    /// </summary>
    static ResourceStatus OfAPod(PodSnapshot pod)
    {
        // A failing container is what the Pod's line says, even when its phase is still Running.
        foreach (ContainerSnapshot container in pod.Containers)
        {
            string? reason = container.WaitingReason;

            if (reason is not null && Failures.Contains(reason))
            {
                return Said(ResourceHealth.Failing, reason);
            }


            // The container's Ready is not looked at, so a last termination by OOMKilled keeps the
            // Pod Failing whatever its present state.
            if (container.LastTerminationReason == "OOMKilled") return Said(ResourceHealth.Failing, "OOMKilled");
        }


        // This is only reached when no container fails. With 2 of 3 ready, a Running Pod reads
        // Running 2/3, Progressing; a Pod with no containers reads Running 0/0, Healthy.
        int ready = pod.Containers.Count(container => container.Ready);

        // Any phase but these four is shown as it stands, Neutral.
        return pod.Phase switch
        {
            "Failed" =>
                Said(ResourceHealth.Failing, "Failed"),

            "Succeeded" =>
                Said(ResourceHealth.Healthy, "Completed"),

            "Running" =>
                Said(ready == pod.Containers.Count ? ResourceHealth.Healthy : ResourceHealth.Progressing,
                    string.Create(CultureInfo.InvariantCulture, $"Running {ready}/{pod.Containers.Count}")),

            "Pending" =>
                Said(ResourceHealth.Progressing, "Pending"),

            _ =>
                Said(ResourceHealth.Neutral, pod.Phase),
        };
    }


    /// <summary>
    /// This sets Text only; Count, Keys and the rest stay null.
    /// </summary>
    static ResourceStatus Said(ResourceHealth health, string text) => new() { Health = health, Text = text };

    /// <summary>
    /// This sets Count only, with no Text unless a caller adds it with a with-expression. Least and
    /// Most are left unset.
    /// </summary>
    static ResourceStatus Counted(ResourceHealth health, StatusCountUnit unit, int value) =>
        new() { Health = health, Count = new StatusCount { Unit = unit, Value = value } };
}
