/*
 * Gathers a snapshot of one cluster context, optionally limited to one namespace, and turns the
 * raw Kubernetes objects into inspection records. InspectAsync starts every listing at once. Each
 * listing waits on a semaphore that lets four run at a time, and passes through OrNoneAsync, which
 * turns a Forbidden reply into an empty list. Pods, ReplicaSets, nodes and jobs come from the
 * gateway's kept copy when that copy is complete, and from the API otherwise. Once every listing
 * has finished, pods and ReplicaSets are joined to find the nodes each workload has ready pods on,
 * endpoint slices are indexed by service, and warnings are grouped per object within a recent
 * window.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using k8s;
using k8s.Autorest;
using k8s.Models;
using ZenvoMex.Application.Analysis;
using ZenvoMex.Domain.Analysis;
using ZenvoMex.Domain.Metrics;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// The cluster's problems, collected in one pass. The listings run four at a time, and a kind
/// the user may not list is simply absent from the result: the findings about it are not
/// reported, and nothing about the rest is lost.
/// </summary>
internal sealed class ClusterInspector(ClusterGateway gateway, TimeProvider time) : IClusterInspector
{
    /// <summary>
    /// Kind names are compared exactly against owner references and written into
    /// WorkloadInspection.Kind, so their casing must match what the API reports.
    /// </summary>
    private const string Deployment = "Deployment";
    private const string StatefulSet = "StatefulSet";
    private const string DaemonSet = "DaemonSet";
    private const string CronJob = "CronJob";
    private const string ReplicaSet = "ReplicaSet";
    /// <summary>
    /// Resource keys looked up in container requests and limits. The memory key also decides
    /// ContainerInspection.MemoryLimited.
    /// </summary>
    private const string TheCpu = "cpu";
    private const string TheMemory = "memory";
    /// <summary>
    /// Condition type whose status "True" marks a pod ready, both in PodOf and in ReadyNodesOf.
    /// </summary>
    private const string Ready = "Ready";
    /// <summary>
    /// Field selector handed to both event listings, so the server returns only warning events.
    /// </summary>
    private const string Warnings = "type=Warning";
    /// <summary>
    /// Label that ties an EndpointSlice to its Service. Slices without it are dropped before
    /// indexing and count towards no service.
    /// </summary>
    private const string ServiceName = "kubernetes.io/service-name";
    /// <summary>
    /// Annotation key shared with RolloutHistory. ReplicaSetOf parses it into a revision number.
    /// </summary>
    private const string Revision = RolloutHistory.TheRevision;
    /// <summary>
    /// Number of listings allowed in flight at once through the gate in InspectAsync.
    /// </summary>
    internal const int Parallelism = 4;

    /// <summary>
    /// Returns ClusterInspection.Empty when the gateway has no client for the context. A null
    /// namespace is passed through to every listing and to the kept-copy filters, where it means no
    /// filtering.
    /// </summary>
    public async Task<ClusterInspection> InspectAsync(string context, string? @namespace, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);

        var client = gateway.ClientOf(context);
        // No client for the context means no listing is started at all.
        if (client is null) return ClusterInspection.Empty;

        // Shared by every gated listing of this call. It is disposed on return, which comes only
        // after Task.WhenAll has seen every task settle, so no listing still waits on it or
        // releases it.
        using var gate = new SemaphoreSlim(Parallelism);

        // Each call starts its listing at once. The listing then waits for a slot inside
        // GatedAsync, and OrNoneAsync wraps the gated task so a Forbidden reply empties only this
        // kind instead of failing the inspection.
        Task<IReadOnlyList<TItem>> InNamespace<TList, TItem>(ResourceKind kind)
            where TList : IItems<TItem>, IMetadata<V1ListMeta> =>
            OrNoneAsync(GatedAsync(gate, () => ListAsync<TList, TItem>(client, kind, @namespace, cancellationToken), cancellationToken));

        // What the gateway already keeps for this cluster: a kind kept in full is filtered
        // instead of listed again.
        var portrait = gateway.PortraitOf(context);

        // The delegate is invoked only when the kept copy cannot serve. Until then it neither
        // lists nor takes a gate slot.
        var pods = KeptOrListedAsync(portrait?.Pods, @namespace, cancellationToken,
            () => InNamespace<V1PodList, V1Pod>(ResourceKinds.Pods));

        var replicaSets = KeptOrListedAsync(portrait?.ReplicaSets, @namespace, cancellationToken,
            () => InNamespace<V1ReplicaSetList, V1ReplicaSet>(ResourceKinds.ReplicaSets));

        // Nodes pass a null namespace, so a kept node list is never filtered by namespace. Nodes
        // have none.
        var nodes = KeptOrListedAsync(portrait?.Nodes, null, cancellationToken,
            () => InNamespace<V1NodeList, V1Node>(ResourceKinds.Nodes));

        var jobs = KeptOrListedAsync(portrait?.Jobs, @namespace, cancellationToken,
            () => InNamespace<V1JobList, V1Job>(ResourceKinds.Jobs));

        // The remaining kinds are always listed from the API. Their tasks start here, so they are
        // already queued on the gate before the wait below.
        var deployments = InNamespace<V1DeploymentList, V1Deployment>(ResourceKinds.Deployments);
        var statefulSets = InNamespace<V1StatefulSetList, V1StatefulSet>(ResourceKinds.StatefulSets);
        var daemonSets = InNamespace<V1DaemonSetList, V1DaemonSet>(ResourceKinds.DaemonSets);
        var cronJobs = InNamespace<V1CronJobList, V1CronJob>(ResourceKinds.CronJobs);

        // DisruptionBudgets, EndpointSlices and StorageClasses are descriptors built locally
        // through Kind, not taken from ResourceKinds.
        var disruptionBudgets = InNamespace<V1PodDisruptionBudgetList, V1PodDisruptionBudget>(DisruptionBudgets);
        var services = InNamespace<V1ServiceList, V1Service>(ResourceKinds.Services);
        var endpointSlices = InNamespace<V1EndpointSliceList, V1EndpointSlice>(EndpointSlices);
        var ingresses = InNamespace<V1IngressList, V1Ingress>(ResourceKinds.Ingresses);
        var claims = InNamespace<V1PersistentVolumeClaimList, V1PersistentVolumeClaim>(ResourceKinds.PersistentVolumeClaims);
        var storageClasses = InNamespace<V1StorageClassList, V1StorageClass>(StorageClasses);
        var autoscalers = InNamespace<V2HorizontalPodAutoscalerList, V2HorizontalPodAutoscaler>(ResourceKinds.HorizontalPodAutoscalers);
        var networkPolicies = InNamespace<V1NetworkPolicyList, V1NetworkPolicy>(ResourceKinds.NetworkPolicies);

        var volumes = InNamespace<V1PersistentVolumeList, V1PersistentVolume>(ResourceKinds.PersistentVolumes);
        // Warnings use the same gate and the same Forbidden handling. A NotFound fallback to core
        // events happens inside WarningsAsync and runs within the same single slot.
        var warnings = OrNoneAsync(GatedAsync(gate, () => WarningsAsync(client, @namespace, cancellationToken), cancellationToken));

        // When none of the four kept kinds can serve, eighteen listings, warnings included,
        // compete for four slots. Any exception other than the ones that were handled surfaces
        // here, but only after every task has settled.
        await Task.WhenAll(pods, replicaSets, nodes, jobs,
            deployments, statefulSets, daemonSets, cronJobs,
            disruptionBudgets, services, endpointSlices, ingresses,
            claims, storageClasses, autoscalers, networkPolicies,
            volumes, warnings);

        // Every task has already completed, so these awaits only unwrap the results.
        var listedPods = await pods;
        var listedReplicaSets = await replicaSets;
        var listedNodes = await nodes;
        var listedJobs = await jobs;
        var listedDeployments = await deployments;
        var listedStatefulSets = await statefulSets;
        var listedDaemonSets = await daemonSets;
        var listedCronJobs = await cronJobs;
        var listedBudgets = await disruptionBudgets;
        var listedServices = await services;
        var listedSlices = await endpointSlices;
        var listedIngresses = await ingresses;
        var listedClaims = await claims;
        var listedClasses = await storageClasses;
        var listedAutoscalers = await autoscalers;
        var listedPolicies = await networkPolicies;
        var listedVolumes = await volumes;
        // GroupedByObject later drops warnings that lack a resource or an instant, or that come
        // before the window start. It sums counts per object and names the reason with the largest
        // summed count, ties going to the ordinally first; for example, BackOff with 2 and Failed
        // with 2 names BackOff.
        var listedWarnings = await warnings;

        // Placement is computed once and then looked up for each Deployment, StatefulSet and
        // DaemonSet below.
        var placed = ReadyNodesOf(listedPods, listedReplicaSets);
        // Slices are keyed by namespace and by the service name from their label. A lookup yields
        // an empty sequence for a missing key, so a service with no slices gets zero ready
        // endpoints and no endpoint entries.
        var endpoints = listedSlices
            .Where(slice => slice.Metadata.Labels?.ContainsKey(ServiceName) == true)
            .ToLookup(slice => (slice.Metadata.NamespaceProperty, Service: slice.Metadata.Labels![ServiceName]));

        // CronJobs are added without a ReadyNodes lookup, since placement only keys Deployments,
        // StatefulSets and DaemonSets. A network policy whose pod selector is missing is given
        // LabelSelector.Everything. Warnings before the current time minus ObjectWarnings.Window
        // are dropped.
        return new ClusterInspection
        {
            Pods = listedPods.Select(PodOf).ToList(),

            Workloads =
            [
                ..listedDeployments.Select(deployment => WorkloadOf(deployment) with
                {
                    ReadyNodes = NodesOf(placed, Deployment, deployment.Metadata)
                }),
                ..listedStatefulSets.Select(statefulSet => WorkloadOf(statefulSet) with
                {
                    ReadyNodes = NodesOf(placed, StatefulSet, statefulSet.Metadata)
                }),
                ..listedDaemonSets.Select(daemonSet => WorkloadOf(daemonSet) with
                {
                    ReadyNodes = NodesOf(placed, DaemonSet, daemonSet.Metadata)
                }),
                ..listedCronJobs.Select(WorkloadOf),
            ],

            Nodes = listedNodes.Select(NodeOf).ToList(),

            Services = listedServices.Select(service => ServiceOf(service, endpoints[(service.Metadata.NamespaceProperty, service.Metadata.Name)])).ToList(),

            Ingresses = listedIngresses.Select(IngressOf).ToList(),

            Claims = listedClaims.Select(ClaimOf).ToList(),

            StorageClasses = listedClasses.Select(storageClass => storageClass.Metadata.Name).ToList(),

            Jobs = listedJobs.Select(JobOf).ToList(),

            Autoscalers = listedAutoscalers.Select(AutoscalerOf).ToList(),

            Warnings = GroupedByObject(listedWarnings, time.GetUtcNow() - ObjectWarnings.Window),

            DisruptionBudgets = listedBudgets.Select(BudgetOf).ToList(),

            ReplicaSets = listedReplicaSets.Select(ReplicaSetOf).ToList(),

            Volumes = listedVolumes.Select(VolumeOf).ToList(),

            NetworkPolicies = listedPolicies.Select(policy => new NetworkPolicyInspection
            {
                Namespace = policy.Metadata.NamespaceProperty,
                Name = policy.Metadata.Name,
                PodSelector = SelectorOf(policy.Spec?.PodSelector) ?? LabelSelector.Everything,
            }).ToList(),
        };
    }

    /// <summary>
    /// The kept copy is used only when it exists and its read reports that it is not truncated.
    /// With a namespace, the kept items are filtered by an exact, case-sensitive match; for
    /// example, kept pods in "a" and "A" with namespace "a" yield only those in "a". A null
    /// namespace returns the kept list unchanged.
    /// </summary>
    private static async Task<IReadOnlyList<TItem>> KeptOrListedAsync<TItem>(
        KeptKind<TItem>? kind,
        string? @namespace,
        CancellationToken cancellationToken,
        Func<Task<IReadOnlyList<TItem>>> listing)
        where TItem : class, IKubernetesObject<V1ObjectMeta>
    {
        // A truncated read falls through to a fresh listing, so a partial copy never stands in for
        // the whole kind.
        if (kind is not null && await kind.ReadAsync(cancellationToken) is { Truncated: false } kept)
        {
            return @namespace is null
                ? kept.Items
                : [.. kept.Items.Where(item => string.Equals(item.Metadata.NamespaceProperty, @namespace, StringComparison.Ordinal))];
        }

        // Only here does the listing start, and with it the gate wait for this kind.
        return await listing();
    }

    /// <summary>Runs a listing once the gate lets it through — at most <see cref="Parallelism"/> at a time.</summary>
    private static async Task<T> GatedAsync<T>(SemaphoreSlim gate, Func<Task<T>> listing, CancellationToken cancellationToken)
    {
        // If the wait is cancelled it throws before the try block, so a slot that was never taken
        // is never released.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The slot is held until the listing's task completes, not merely until it starts.
            return await listing().ConfigureAwait(false);
        }
        finally
        {
            // Released in finally, so a listing that fails or is cancelled still frees its slot
            // for the ones waiting.
            gate.Release();
        }
    }

    /// <summary>
    /// Each of these descriptors is built at version v1 through Kind.
    /// </summary>
    private static readonly ResourceKind DisruptionBudgets = Kind("PodDisruptionBudget", "policy", "poddisruptionbudgets", namespaced: true);
    private static readonly ResourceKind EndpointSlices = Kind("EndpointSlice", "discovery.k8s.io", "endpointslices", namespaced: true);
    private static readonly ResourceKind StorageClasses = Kind("StorageClass", "storage.k8s.io", "storageclasses", namespaced: false);
    /// <summary>
    /// Events from the events.k8s.io group. WarningsAsync turns to ResourceKinds.Events when this
    /// group answers NotFound.
    /// </summary>
    private static readonly ResourceKind GroupEvents = Kind("Event", "events.k8s.io", "events", namespaced: true);

    /// <summary>
    /// Builds a v1 descriptor whose Name equals its manifest kind. Every kind built here is placed
    /// in the Cluster category, whatever its namespacing.
    /// </summary>
    private static ResourceKind Kind(string manifestKind, string group, string plural, bool namespaced) => new()
    {
        Name = manifestKind,
        ManifestKind = manifestKind,
        Group = group,
        Version = "v1",
        Plural = plural,
        IsNamespaced = namespaced,
        Category = ResourceCategory.Cluster,
    };

    /// <summary>A kind the user may not list is absent from the result.</summary>
    private static async Task<IReadOnlyList<TItem>> OrNoneAsync<TItem>(Task<IReadOnlyList<TItem>> listing)
    {
        // Only an HTTP reply of Forbidden is caught. Other statuses, cancellation and any other
        // exception propagate to Task.WhenAll.
        try
        {
            return await listing;
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.Forbidden)
        {
            // An empty list leaves every collection derived from this kind empty instead of
            // failing the inspection.
            return [];
        }
    }

    /// <summary>
    /// fields is an optional field selector passed to LeanLists together with the gateway's Listing
    /// setting. Only the items are kept; the list metadata is discarded.
    /// </summary>
    private async Task<IReadOnlyList<TItem>> ListAsync<TList, TItem>(IKubernetes client, ResourceKind kind, string? @namespace, CancellationToken cancellationToken, string? fields = null)
        where TList : IItems<TItem>, IMetadata<V1ListMeta> =>
        (await LeanLists.ListAsync<TList, TItem>(client, kind, @namespace, gateway.Listing, cancellationToken, fields)).Items;

    /// <summary>
    /// Warnings from the events.k8s.io API, or from the core API's events where the cluster
    /// does not serve that group.
    /// </summary>
    private async Task<IReadOnlyList<Warning>> WarningsAsync(IKubernetes client, string? @namespace, CancellationToken cancellationToken)
    {
        // A Forbidden reply from the group listing is not caught here. It reaches OrNoneAsync and
        // yields no warnings, without trying the core events.
        try
        {
            return [.. (await ListAsync<Eventsv1EventList, Eventsv1Event>(client, GroupEvents, @namespace, cancellationToken, Warnings)).Select(WarningOf)];
        }
        catch (HttpOperationException exception) when (exception.Response.StatusCode == HttpStatusCode.NotFound)
        {
            // Only a NotFound reply leads here. This retry uses the same warning field selector,
            // and any failure it raises propagates.
            return [.. (await ListAsync<Corev1EventList, Corev1Event>(client, ResourceKinds.Events, @namespace, cancellationToken, Warnings)).Select(WarningOf)];
        }
    }

    /// <summary>
    /// Count prefers the series count, then the deprecated count, and is at least 1; a series count
    /// of 0 becomes 1, and so does no count at all. The instant prefers the series' last
    /// observation, then eventTime, then the deprecated last timestamp. When none is set, At is
    /// null and the warning is later dropped.
    /// </summary>
    private static Warning WarningOf(Eventsv1Event @event) => new()
    {
        Resource = ResourceOf(@event.Regarding),
        Reason = @event.Reason ?? string.Empty,
        Count = Math.Max(1, @event.Series?.Count ?? @event.DeprecatedCount ?? 1),
        At = InstantOf(@event.Series?.LastObservedTime) ?? InstantOf(@event.EventTime) ?? InstantOf(@event.DeprecatedLastTimestamp),
    };

    /// <summary>
    /// Same rules for core events, except that lastTimestamp is tried before eventTime.
    /// </summary>
    private static Warning WarningOf(Corev1Event @event) => new()
    {
        Resource = ResourceOf(@event.InvolvedObject),
        Reason = @event.Reason ?? string.Empty,
        Count = Math.Max(1, @event.Series?.Count ?? @event.Count ?? 1),
        At = InstantOf(@event.Series?.LastObservedTime) ?? InstantOf(@event.LastTimestamp) ?? InstantOf(@event.EventTime),
    };

    /// <summary>
    /// An object reference lacking a kind or a name yields no resource, and its warning is then
    /// left out of the grouping. An empty namespace is stored as null, the same as a missing one.
    /// </summary>
    private static FindingResource? ResourceOf(V1ObjectReference? reference) =>
        reference is { Kind: { } kind, Name: { } name }
            ? new FindingResource
            {
                Kind = kind,
                ApiVersion = reference.ApiVersion,
                Namespace = string.IsNullOrEmpty(reference.NamespaceProperty) ? null : reference.NamespaceProperty,
                Name = name,
            }
            : null;

    /// <summary>Recent warnings grouped by object: counts added, the most frequent reason named.</summary>
    private static IReadOnlyList<ObjectWarnings> GroupedByObject(IReadOnlyList<Warning> warnings, DateTimeOffset since) =>
    [
        ..warnings
            .Where(warning => warning is { Resource: not null, At: { } at } && at >= since)
            .GroupBy(warning => warning.Resource!)
            .Select(group => new ObjectWarnings
            {
                Resource = group.Key,
                Count = group.Sum(warning => warning.Count),
                Reason = group.GroupBy(warning => warning.Reason, StringComparer.Ordinal)
                              .OrderByDescending(reason => reason.Sum(warning => warning.Count))
                              .ThenBy(reason => reason.Key, StringComparer.Ordinal)
                              .First().Key,
            }),
    ];

    /// <summary>
    /// Builds on Read and adds readiness, labels, owner, node, service account, and the names of
    /// the ConfigMaps, Secrets and claims the pod refers to. References are collected from plain
    /// volumes, projected volume sources, envFrom entries and single-variable valueFrom sources.
    /// </summary>
    private static PodInspection PodOf(V1Pod pod)
    {
        var volumes = pod.Spec?.Volumes ?? [];
        var sources = volumes.SelectMany(volume => volume.Projected?.Sources ?? []).ToList();
        // Init containers count for references, but Read lists only regular containers under
        // Containers.
        var containers = (pod.Spec?.Containers ?? []).Concat(pod.Spec?.InitContainers ?? []).ToList();
        var envFrom = containers.SelectMany(container => container.EnvFrom ?? []).ToList();
        // Only variables that have a valueFrom are kept; OfType drops the nulls.
        var variables = containers.SelectMany(container => container.Env ?? []).Select(variable => variable.ValueFrom).OfType<V1EnvVarSource>().ToList();

        // Ready holds only when a Ready condition has status exactly "True", so a missing
        // condition or status reads as not ready. An empty node or service account name is stored
        // as null.
        return Read(pod) with
        {
            Ready = pod.Status?.Conditions?.Any(condition => condition.Type == Ready && condition.Status == "True") == true,
            Labels = pod.Metadata.Labels is { } labels ? new Dictionary<string, string>(labels) : [],
            Owner = ControllerOf(pod.Metadata) is { } owner ? new OwnerInspection { Kind = owner.Kind, Name = owner.Name } : null,
            Node = string.IsNullOrEmpty(pod.Spec?.NodeName) ? null : pod.Spec.NodeName,
            ServiceAccount = string.IsNullOrEmpty(pod.Spec?.ServiceAccountName) ? null : pod.Spec.ServiceAccountName,

            ConfigMaps = Names([
                ..volumes.Select(volume => volume.ConfigMap?.Name),
                ..sources.Select(source => source.ConfigMap?.Name),
                ..envFrom.Select(source => source.ConfigMapRef?.Name),
                ..variables.Select(source => source.ConfigMapKeyRef?.Name),
            ]),

            Secrets = Names([
                ..volumes.Select(volume => volume.Secret?.SecretName),
                ..sources.Select(source => source.Secret?.Name),
                ..envFrom.Select(source => source.SecretRef?.Name),
                ..variables.Select(source => source.SecretKeyRef?.Name),
            ]),

            Claims = Names(volumes.Select(volume => volume.PersistentVolumeClaim?.ClaimName)),
        };
    }

    /// <summary>
    /// Drops nulls and empty names and removes exact duplicates. For example, "app", null, "",
    /// "app" and "db" give "app" and "db".
    /// </summary>
    private static IReadOnlyList<string> Names(IEnumerable<string?> names) =>
        [.. names.OfType<string>().Where(name => name.Length > 0).Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// Base record for PodOf. A missing creation time becomes DateTimeOffset.MinValue, a missing
    /// phase becomes "Unknown", and Scheduled mirrors the first PodScheduled condition if there is
    /// one.
    /// </summary>
    private static PodInspection Read(V1Pod pod) => new()
    {
        Namespace = pod.Metadata.NamespaceProperty,
        Name = pod.Metadata.Name,
        CreatedAt = InstantOf(pod.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Phase = pod.Status?.Phase ?? "Unknown",
        Scheduled = pod.Status?.Conditions?.FirstOrDefault(condition => condition.Type == "PodScheduled") is { } scheduled
            ? new InspectedCondition
            {
                Type = scheduled.Type, Status = scheduled.Status, Reason = scheduled.Reason,
                Message = scheduled.Message, Since = InstantOf(scheduled.LastTransitionTime),
            }
            : null,
        Containers = [..pod.Spec?.Containers?.Select(container => ContainerOf(container, pod.Status?.ContainerStatuses)) ?? []],
    };

    /// <summary>
    /// The status is matched by container name. A container without a status reports no waiting
    /// reason, zero restarts and no last end.
    /// </summary>
    private static ContainerInspection ContainerOf(V1Container container, IList<V1ContainerStatus>? statuses)
    {
        var status = statuses?.FirstOrDefault(each => each.Name == container.Name);

        // A container that has ended is explained by its own end; one that runs or waits again,
        // by the previous attempt's.
        var lastEnd = status?.State?.Terminated is not null && status.State.Running is null && status.State.Waiting is null
                      ? status.State.Terminated
                      : status?.LastState?.Terminated;

        // MemoryLimited checks only that a memory limit key is present, not what value it holds.
        return new ContainerInspection
        {
            Name = container.Name,
            Image = container.Image,
            MemoryLimited = container.Resources?.Limits?.ContainsKey(TheMemory) == true,
            WaitingReason = status?.State?.Waiting?.Reason,
            WaitingMessage = status?.State?.Waiting?.Message,
            Restarts = status?.RestartCount ?? 0,
            LastEnd = lastEnd is null ? null : new ContainerEnd
            {
                Reason = lastEnd.Reason,
                ExitCode = lastEnd.ExitCode,
                At = InstantOf(lastEnd.FinishedAt),
            },
        };
    }

    /// <summary>
    /// A missing replica count reads as 1, the API's default, and a missing ready count as 0.
    /// Rollout mirrors the first Progressing condition and keeps its last update time as well as
    /// its transition time.
    /// </summary>
    private static WorkloadInspection WorkloadOf(V1Deployment deployment) => new()
    {
        Kind = Deployment,
        Namespace = deployment.Metadata.NamespaceProperty,
        Name = deployment.Metadata.Name,
        CreatedAt = InstantOf(deployment.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Desired = deployment.Spec?.Replicas ?? 1,
        Ready = deployment.Status?.ReadyReplicas ?? 0,
        Template = TemplateOf(deployment.Spec?.Template),
        Rollout = deployment.Status?.Conditions?.FirstOrDefault(condition => condition.Type == "Progressing") is { } progressing
            ? new InspectedCondition
            {
                Type = progressing.Type, Status = progressing.Status, Reason = progressing.Reason,
                Message = progressing.Message, Since = InstantOf(progressing.LastTransitionTime),
                UpdatedAt = InstantOf(progressing.LastUpdateTime),
            }
            : null,
    };

    /// <summary>
    /// Same defaults as a Deployment. No rollout condition is read for a StatefulSet.
    /// </summary>
    private static WorkloadInspection WorkloadOf(V1StatefulSet statefulSet) => new()
    {
        Kind = StatefulSet,
        Namespace = statefulSet.Metadata.NamespaceProperty,
        Name = statefulSet.Metadata.Name,
        CreatedAt = InstantOf(statefulSet.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Desired = statefulSet.Spec?.Replicas ?? 1,
        Ready = statefulSet.Status?.ReadyReplicas ?? 0,
        Template = TemplateOf(statefulSet.Spec?.Template),
    };

    /// <summary>A DaemonSet wants one pod on each node it is scheduled to — it declares no replicas.</summary>
    private static WorkloadInspection WorkloadOf(V1DaemonSet daemonSet) => new()
    {
        Kind = DaemonSet,
        Namespace = daemonSet.Metadata.NamespaceProperty,
        Name = daemonSet.Metadata.Name,
        CreatedAt = InstantOf(daemonSet.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Desired = daemonSet.Status?.DesiredNumberScheduled ?? 0,
        Ready = daemonSet.Status?.NumberReady ?? 0,
        Template = TemplateOf(daemonSet.Spec?.Template),
    };

    /// <summary>
    /// A CronJob declares no replicas, so Desired and Ready are both 0. The template comes from the
    /// job template's pod template, and a missing level anywhere gives an empty template.
    /// </summary>
    private static WorkloadInspection WorkloadOf(V1CronJob cronJob) => new()
    {
        Kind = CronJob,
        Namespace = cronJob.Metadata.NamespaceProperty,
        Name = cronJob.Metadata.Name,
        CreatedAt = InstantOf(cronJob.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Desired = 0,
        Ready = 0,
        Template = TemplateOf(cronJob.Spec?.JobTemplate?.Spec?.Template),
    };

    /// <summary>
    /// Unschedulable defaults to false. Every node condition is copied, with its transition time
    /// marked as UTC.
    /// </summary>
    private static NodeInspection NodeOf(V1Node node) => new()
    {
        Name = node.Metadata.Name,
        Unschedulable = node.Spec?.Unschedulable ?? false,
        Conditions = [..node.Status?.Conditions?.Select(condition => new InspectedCondition
        {
            Type = condition.Type,
            Status = condition.Status,
            Reason = condition.Reason,
            Message = condition.Message,
            Since = InstantOf(condition.LastTransitionTime),
        }) ?? []],
    };

    /// <summary>
    /// A missing phase reads as Pending. A volume without a claim reference leaves both claim
    /// fields null.
    /// </summary>
    private static VolumeInspection VolumeOf(V1PersistentVolume volume) => new()
    {
        Name = volume.Metadata.Name,
        Phase = volume.Status?.Phase ?? "Pending",
        ClaimNamespace = volume.Spec?.ClaimRef?.NamespaceProperty,
        Claim = volume.Spec?.ClaimRef?.Name,
    };

    /// <summary>
    /// Counts ready addresses across the service's slices; for example, one ready endpoint with two
    /// addresses plus one not-ready endpoint with one address give ReadyEndpoints 2. Endpoints gets
    /// one entry for each endpoint that targets a named Pod, ready or not.
    /// </summary>
    private static ServiceInspection ServiceOf(V1Service service, IEnumerable<V1EndpointSlice> slices)
    {
        var ready = 0;
        var endpoints = new List<EndpointInspection>();

        foreach (var endpoint in slices.SelectMany(slice => slice.Endpoints ?? []))
        {
            // A null Ready condition is read as ready, so slices that omit conditions still count.
            var isReady = endpoint.Conditions?.Ready ?? true;

            if (isReady) ready += endpoint.Addresses?.Count ?? 0;

            // Only named Pod targets are recorded. Endpoints with other targets still add to the
            // ready count above.
            if (endpoint.TargetRef is { Kind: "Pod", Name: not null } target)
            {
                endpoints.Add(new EndpointInspection { Pod = endpoint.TargetRef.Name, Ready = isReady });
            }
        }

        // Type defaults to ClusterIP, the API's default. A service without a selector gets an
        // empty map, not null.
        return new ServiceInspection
        {
            Namespace = service.Metadata.NamespaceProperty,
            Name = service.Metadata.Name,
            Type = service.Spec?.Type ?? "ClusterIP",
            Selector = service.Spec?.Selector is { } labels ? new Dictionary<string, string>(labels) : [],
            Ports = [..service.Spec?.Ports?.Select(port => new ServicePortInspection { Port = port.Port, Name = port.Name }) ?? []],
            ReadyEndpoints = ready,
            Endpoints = endpoints,
        };
    }

    /// <summary>
    /// Collects service backends from the default backend and then every HTTP path, keeping
    /// duplicates. Missing backends and backends that name no service are dropped by OfType. A port
    /// is recorded by number when it has one and by name only otherwise, so at most one of the two
    /// is set.
    /// </summary>
    private static IngressInspection IngressOf(V1Ingress ingress) => new()
    {
        Namespace = ingress.Metadata.NamespaceProperty,
        Name = ingress.Metadata.Name,
        Backends = [..new[] { ingress.Spec?.DefaultBackend }
            .Concat((ingress.Spec?.Rules ?? []).SelectMany(rule => rule.Http?.Paths ?? []).Select(path => path.Backend))
            .Select(backend => backend?.Service)
            .OfType<V1IngressServiceBackend>()
            .Select(backend => new IngressBackendInspection
            {
                Service = backend.Name,
                PortNumber = backend.Port?.Number,
                PortName = backend.Port?.Number is null ? backend.Port?.Name : null,
            })],
    };

    /// <summary>
    /// A missing phase reads as Pending. Empty storage class or volume names are stored as null,
    /// the same as missing ones.
    /// </summary>
    private static ClaimInspection ClaimOf(V1PersistentVolumeClaim claim) => new()
    {
        Namespace = claim.Metadata.NamespaceProperty,
        Name = claim.Metadata.Name,
        CreatedAt = InstantOf(claim.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Phase = claim.Status?.Phase ?? "Pending",
        StorageClass = string.IsNullOrEmpty(claim.Spec?.StorageClassName) ? null : claim.Spec.StorageClassName,
        Volume = string.IsNullOrEmpty(claim.Spec?.VolumeName) ? null : claim.Spec.VolumeName,
    };

    /// <summary>
    /// Deployment and DeploymentUid are set only when the owner chosen by ControllerOf is a
    /// Deployment. Missing replica and ready counts read as 1 and 0.
    /// </summary>
    private static ReplicaSetInspection ReplicaSetOf(V1ReplicaSet replicaSet)
    {
        var owner = ControllerOf(replicaSet.Metadata);

        // The annotation is parsed as an invariant-culture integer. A missing or unparsable value
        // gives 0; for example "3" gives 3 and "3a" gives 0.
        var revision = replicaSet.Metadata.Annotations?.TryGetValue(Revision, out var value) == true && long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsed) ? parsed : 0L;

        return new ReplicaSetInspection
        {
            Namespace = replicaSet.Metadata.NamespaceProperty,
            Name = replicaSet.Metadata.Name,
            Deployment = owner?.Kind == Deployment ? owner.Name : null,
            DeploymentUid = owner?.Kind == Deployment ? owner.Uid : null,
            Revision = revision,
            CreatedAt = InstantOf(replicaSet.Metadata.CreationTimestamp),
            Desired = replicaSet.Spec?.Replicas ?? 1,
            Ready = replicaSet.Status?.ReadyReplicas ?? 0,
        };
    }

    /// <summary>
    /// The nodes each workload has ready pods on: every pod that names a node and has the
    /// <b>Ready</b> condition True. A Deployment's pods are controlled by its ReplicaSet, so that
    /// ReplicaSet's own controller names the Deployment; StatefulSet and DaemonSet pods name their
    /// workload directly.
    /// </summary>
    private static IReadOnlyDictionary<(string Kind, string Namespace, string Name), IReadOnlyList<string>> ReadyNodesOf(
        IReadOnlyList<V1Pod> pods, IReadOnlyList<V1ReplicaSet> replicaSets)
    {
        // Maps each Deployment-owned ReplicaSet, keyed by namespace and name, to its Deployment's
        // name. ToDictionary throws on a repeated key, and one listing holds each namespaced name
        // once.
        var deployments = replicaSets
            .Select(replicaSet => (replicaSet.Metadata, Controller: ControllerOf(replicaSet.Metadata)))
            .Where(pair => pair.Controller?.Kind == Deployment)
            .ToDictionary(pair => (pair.Metadata.NamespaceProperty, pair.Metadata.Name), pair => pair.Controller!.Name);

        // A node is added once per ready pod and is not deduplicated. For example, ReplicaSet
        // web-1 in namespace a owned by Deployment web, with two ready pods on n1, gives
        // (Deployment, a, web) the list n1, n1.
        return pods
            .Where(pod => !string.IsNullOrEmpty(pod.Spec?.NodeName) && pod.Status?.Conditions?.Any(condition => condition.Type == Ready && condition.Status == "True") == true)
            .Select(pod =>
            {
                var @namespace = pod.Metadata.NamespaceProperty;

                (string Kind, string Namespace, string Name)? controller = ControllerOf(pod.Metadata) switch
                {
                    { Kind: ReplicaSet } replicaSet => deployments.TryGetValue((@namespace, replicaSet.Name), out var name)
                        ? (Kind: Deployment, Namespace: @namespace, Name: name)
                        : null,

                    { Kind: StatefulSet or DaemonSet } owner => (Kind: owner.Kind, Namespace: @namespace, Name: owner.Name),

                    _ => null,
                };

                // The filter above has already ensured that the node name is non-empty.
                return (Controller: controller, Node: pod.Spec!.NodeName!);
            })
            .Where(pair => pair.Controller is not null)
            .GroupBy(pair => pair.Controller!.Value)
            .ToDictionary(group => group.Key, group => (IReadOnlyList<string>)group.Select(pair => pair.Node).ToList());
    }

    /// <summary>
    /// A workload with no ready placed pods gets an empty list rather than null.
    /// </summary>
    private static IReadOnlyList<string> NodesOf(IReadOnlyDictionary<(string Kind, string Namespace, string Name), IReadOnlyList<string>> placed, string kind, V1ObjectMeta metadata) =>
        placed.GetValueOrDefault((kind, metadata.NamespaceProperty, metadata.Name)) ?? [];

    /// <summary>
    /// Prefers the owner flagged as controller and otherwise takes the first owner; no owners gives
    /// null. For example, owners A and B with only B flagged give B, and with neither flagged give
    /// A.
    /// </summary>
    private static V1OwnerReference? ControllerOf(V1ObjectMeta? metadata)
    {
        var owners = metadata?.OwnerReferences;
        return owners is { Count: > 0 } ? owners.FirstOrDefault(reference => reference.Controller == true) ?? owners[0] : null;
    }

    /// <summary>
    /// A null template or spec gives empty labels and containers, no anti-affinity and zero spread
    /// constraints. Only regular containers are read, and each probe is reduced to whether it is
    /// present.
    /// </summary>
    private static PodTemplateInspection TemplateOf(V1PodTemplateSpec? template)
    {
        var spec = template?.Spec;

        return new PodTemplateInspection
        {
            Labels = template?.Metadata?.Labels is { } labels ? new Dictionary<string, string>(labels) : [],

            Containers = [..(spec?.Containers ?? []).Select(container => new TemplateContainerInspection
            {
                Name = container.Name,
                Image = container.Image,
                PullPolicy = container.ImagePullPolicy,
                Resources = new ContainerResources
                {
                    CpuRequest = CpuIn(container.Resources?.Requests),
                    CpuLimit = CpuIn(container.Resources?.Limits),
                    MemoryRequest = MemoryIn(container.Resources?.Requests),
                    MemoryLimit = MemoryIn(container.Resources?.Limits),
                },
                Readiness = container.ReadinessProbe is not null,
                Liveness = container.LivenessProbe is not null,
                Startup = container.StartupProbe is not null,
            })],

            AntiAffinity = spec?.Affinity?.PodAntiAffinity is not null,
            SpreadConstraints = spec?.TopologySpreadConstraints?.Count ?? 0,
        };
    }

    /// <summary>
    /// Null when the map or the cpu key is missing. Converting the quantity is left to Quantities.
    /// </summary>
    private static Cpu? CpuIn(IDictionary<string, ResourceQuantity>? quantities) =>
        quantities is not null && quantities.TryGetValue(TheCpu, out var quantity) ? Quantities.CpuOf(quantity) : null;

    /// <summary>
    /// Same as CpuIn, for the memory key.
    /// </summary>
    private static Memory? MemoryIn(IDictionary<string, ResourceQuantity>? quantities) =>
        quantities is not null && quantities.TryGetValue(TheMemory, out var quantity) ? Quantities.MemoryOf(quantity) : null;

    /// <summary>
    /// MinAvailable and MaxUnavailable keep the IntOrString value as a string, whether a count or a
    /// percentage. Status counts default to 0 when there is no status, and Allowed mirrors the
    /// DisruptionAllowed condition.
    /// </summary>
    private static DisruptionBudgetInspection BudgetOf(V1PodDisruptionBudget budget) => new()
    {
        Namespace = budget.Metadata.NamespaceProperty,
        Name = budget.Metadata.Name,
        CreatedAt = InstantOf(budget.Metadata.CreationTimestamp) ?? DateTimeOffset.MinValue,
        Selector = SelectorOf(budget.Spec?.Selector),
        MinAvailable = budget.Spec?.MinAvailable?.Value,
        MaxUnavailable = budget.Spec?.MaxUnavailable?.Value,
        DisruptionsAllowed = budget.Status?.DisruptionsAllowed ?? 0,
        CurrentHealthy = budget.Status?.CurrentHealthy ?? 0,
        ExpectedPods = budget.Status?.ExpectedPods ?? 0,
        Allowed = budget.Status?.Conditions?.FirstOrDefault(condition => condition.Type == "DisruptionAllowed") is { } allowed
            ? new InspectedCondition
            {
                Type = allowed.Type, Status = allowed.Status, Reason = allowed.Reason,
                Message = allowed.Message, Since = InstantOf(allowed.LastTransitionTime),
            }
            : null,
    };

    /// <summary>
    /// A null selector gives null, which the network policy mapping turns into
    /// LabelSelector.Everything, while a budget keeps the null. An empty selector gives empty
    /// labels and expressions.
    /// </summary>
    private static LabelSelector? SelectorOf(V1LabelSelector? selector) => selector is null ? null : new LabelSelector
    {
        MatchLabels = selector.MatchLabels is { } labels ? new Dictionary<string, string>(labels) : [],

        MatchExpressions = [..(selector.MatchExpressions ?? []).Select(expression => new LabelRequirement
        {
            Key = expression.Key,
            Operator = expression.OperatorProperty,
            Values = [.. expression.Values ?? []],
        })],
    };

    /// <summary>
    /// CronJob names the first owner of kind CronJob, whether or not it is the controller. Failure
    /// and Completion mirror the Failed and Complete conditions when present.
    /// </summary>
    private static JobInspection JobOf(V1Job job) => new()
    {
        Namespace = job.Metadata.NamespaceProperty,
        Name = job.Metadata.Name,
        CronJob = job.Metadata.OwnerReferences?.FirstOrDefault(owner => owner.Kind == CronJob)?.Name,
        Failure = ConditionOf(job.Status?.Conditions, "Failed"),
        Completion = ConditionOf(job.Status?.Conditions, "Complete"),
    };

    /// <summary>
    /// Minimum defaults to 1 when unset. Maximum and Current default to 0 when the spec or the
    /// status is missing.
    /// </summary>
    private static AutoscalerInspection AutoscalerOf(V2HorizontalPodAutoscaler autoscaler) => new()
    {
        Namespace = autoscaler.Metadata.NamespaceProperty,
        Name = autoscaler.Metadata.Name,
        TargetKind = autoscaler.Spec?.ScaleTargetRef?.Kind,
        TargetName = autoscaler.Spec?.ScaleTargetRef?.Name,
        Current = autoscaler.Status?.CurrentReplicas ?? 0,
        Minimum = autoscaler.Spec?.MinReplicas ?? 1,
        Maximum = autoscaler.Spec?.MaxReplicas ?? 0,
        Active = ConditionOf(autoscaler.Status?.Conditions, "ScalingActive"),
        Limited = ConditionOf(autoscaler.Status?.Conditions, "ScalingLimited"),
    };

    /// <summary>
    /// Copies the first condition of the given type with its transition time marked as UTC, or
    /// returns null when there is none.
    /// </summary>
    private static InspectedCondition? ConditionOf(IList<V1JobCondition>? conditions, string type)
    {
        var condition = conditions?.FirstOrDefault(condition => condition.Type == type);
        if (condition is null) return null;

        return new InspectedCondition
        {
            Type = condition.Type, Status = condition.Status, Reason = condition.Reason,
            Message = condition.Message, Since = InstantOf(condition.LastTransitionTime),
        };
    }

    /// <summary>
    /// Same as the job overload, for autoscaler conditions.
    /// </summary>
    private static InspectedCondition? ConditionOf(IList<V2HorizontalPodAutoscalerCondition>? conditions, string type)
    {
        var condition = conditions?.FirstOrDefault(condition => condition.Type == type);
        if (condition is null) return null;

        return new InspectedCondition
        {
            Type = condition.Type, Status = condition.Status, Reason = condition.Reason,
            Message = condition.Message, Since = InstantOf(condition.LastTransitionTime),
        };
    }

    /// <summary>
    /// Relabels the time as UTC without shifting it and then wraps it with a zero offset; for
    /// example, 10:00 of any kind becomes 10:00 +00:00. Null stays null.
    /// </summary>
    private static DateTimeOffset? InstantOf(DateTime? time) =>
        time is { } value ? new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)) : null;

    /// <summary>
    /// One event reduced to its object, reason, count and latest instant. GroupedByObject sums
    /// these per resource.
    /// </summary>
    private sealed record Warning
    {
        /// <summary>
        /// Null when the event's object lacks a kind or a name. Such warnings are not grouped.
        /// </summary>
        public required FindingResource? Resource { get; init; }

        public required string Reason { get; init; }

        /// <summary>
        /// At least 1, taken from the series count or the legacy count.
        /// </summary>
        public required int Count { get; init; }

        /// <summary>
        /// Null when the event carries none of the times tried. Such warnings are not grouped.
        /// </summary>
        public required DateTimeOffset? At { get; init; }
    }
}
