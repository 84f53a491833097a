using ZenvoMex.Application.Logs;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Terminals;
using ZenvoMex.Domain.Resources;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Clusters;

/// <summary>Opens a cluster from the context it is declared under - bytes stay client-side after the connection opens (<c>contexts.md</c>)</summary>
/// <remarks>
/// The monitored event stream of <c>CONTEXTS.md</c> "Live details" runs on it, so do the reads <c>MAIN.md</c> "Required Data" calls for, and the manifest writes <c>MANIFEST.md</c> "Review" is built on. A failed cluster is an output, not a fault.
///
/// Opening does the described challenge <em>and</em> one read lists the context's namespaces: the overview's per-namespace grouping needs them before its first draw (<c>clusters.md</c> "Opening and closing a context").
/// </remarks>
public interface IClusterGateway
{
    /// <summary>Brings up the context's opening once and lists its namespaces</summary>
    /// <remarks>
    /// The opening - decoding the referenced file, the tunnel, the client's grant - is per cluster and the desktop is the client's own, so it is one gateway per context: reads from any number of screens share it, and opened windows over the same context share what the first window's opening granted (<c>contexts.md</c> "Opening and closing a context").
    ///
    /// Ends when <see cref="Close"/> runs.
    /// </remarks>
    /// <param name="context">The context declared in the operator's kubeconfig</param>
    /// <param name="cancellationToken">Whether to stop waiting - cancelling leaves the gateway usable and the opening retryable, the same as a cluster that did not answer (<c>clusters.md</c> "Status")</param>
    /// <returns>The opening's outcome - opened with the namespaces, or the failure the flow named to stop</returns>
    Task<ClusterOpening> OpenAsync(string context, CancellationToken cancellationToken);

    /// <summary>Brings up a context as it is being declared, without keeping it open</summary>
    /// <remarks>
    /// Reads the declaration fresh rather than reusing what an opening already holds - the add screens check a context against exactly what writing it down would declare (<c>contexts.md</c> "Adding a context", "Changing a declaration").
    /// </remarks>
    /// <param name="context">The declaration being written down - name, cluster, authentication and defaults</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the test found - together, or where it stopped</returns>
    Task<ClusterOpening> TestAsync(Domain.Clusters.NewContext context, CancellationToken cancellationToken);

    /// <summary>Ends the context's opening - pending opens waiting on it stop together</summary>
    void Close(string context);

    /// <summary>Lists resources of a kind (<c>MAIN.md</c> "Required Data") - filters mean narrower requests, not client-side filtering of everything (<c>cluster-component-queries.md</c> "Permissions")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="labels">An extra label filter - standard selector syntax</param>
    Task<ResourceListing> ListAsync(string context, ResourceKind kind, string? @namespace = null, string? labels = null, CancellationToken cancellationToken = default);

    /// <summary>Lists resources of a kind without the heavy parts (<c>cluster-component-queries.md</c> "Permissions")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The same purpose the watch call's filter has</param>
    Task<ResourceListing> ListMetadataAsync(string context, ResourceKind kind, string? @namespace, string? name, CancellationToken cancellationToken);

    /// <summary>Lists pods for a namespace - for the phases and for why each is not running (<c>MAIN.md</c> "Required Data")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="namespace">The namespace</param>
    Task<ResourceListing> ListPodStatesAsync(string context, string? @namespace, CancellationToken cancellationToken);

    /// <summary>Watches pods for a namespace - the live parts of the namespace screen</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="namespace">The namespace</param>
    /// <param name="version">The listing's version - the resource version has to stay continuous with the list (<c>MAIN.md</c> "Required Data")</param>
    IAsyncEnumerable<ResourceEvent> WatchPodStatesAsync(string context, string? @namespace, string version, CancellationToken cancellationToken);

    /// <summary>Reads one resource the manifest screen checks a document against (<c>MANIFEST.md</c> "Review")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    Task<ResourceReading> ReadAsync(string context, ResourceKind kind, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Reads one resource of a kind the fixed tables do not cover (<c>MANIFEST.md</c> "Review")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its place in the group's discovery, both from <see cref="DiscoverAsync"/></param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>The reading's outcome</returns>
    Task<ResourceReading> ReadAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Reads which kinds a typed apiVersion serves and the shape of a manifest they accept, from the cluster itself (<c>MANIFEST.md</c> "Review")</summary>
    /// <remarks>
    /// The cluster's own group/version discovery and its `apiextensions` schemas are what the version answers with (`resources/manifests.md` "Versions and settings").
    ///
    /// A build that publishes nothing the desktop may read answers with an empty result; grants are the cluster's business, never a reason to refuse, and without them the manifest's only check is the cluster's apply (`contexts.md` "Review and apply").
    ///
    /// Never throws - the context or its declaration going away is the same empty result.
    /// </remarks>
    Task<ResourceTypeDiscovery> DiscoverAsync(string context, string? apiVersion, string? kind, CancellationToken cancellationToken);

    /// <summary>Reads the shape a discovered kind is created from, when the cluster's own document publishes it</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the document said - empty when the build's document does not name the kind</returns>
    Task<ManifestSchemaReading> ReadSchemaAsync(string context, ResourceType type, CancellationToken cancellationToken);

    /// <summary>Applies a manifest with `kubectl apply`'s field-ownership (<c>MANIFEST.md</c> "Review")</summary>
    /// <remarks>
    /// The cluster checks what a modifying call carries and what permits it (<c>cluster-component-queries.md</c> "Access control imposed by the broker") - this is the confirmation's apply, never attempted silently.
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its place in the group's discovery, both from <see cref="DiscoverAsync"/></param>
    /// <param name="manifest">What to apply</param>
    /// <param name="force">Take the fields other managers own - the confirmation's `Force` checkbox (<c>MANIFEST.md</c> "Review"); off, a conflict is the answer (<c>manifests.md#dry-run-and-conflicts</c>)</param>
    /// <param name="dryRun">Check what the call would change without saving anything</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the cluster said in full - the operator decides what a refusal means</returns>
    Task<ResourceWriting> ApplyAsync(string context, ResourceType type, ResourceManifest manifest, bool force, bool dryRun, CancellationToken cancellationToken);

    /// <summary>Creates a manifest with the cluster's own ownership - the call a generated manifest goes to at the end of its flow (<c>MANIFEST.md</c> "Generate")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity</param>
    /// <param name="manifest">What to create - the cluster validates what arrives (<c>manifests.md#generation-and-validation</c>), so what the screen's checks pass is not taken as the whole answer</param>
    /// <param name="dryRun">Check the create without saving it - what a preview asks first</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the cluster said in full - the operator decides what a refusal means</returns>
    Task<ResourceWriting> CreateAsync(string context, ResourceType type, ResourceManifest manifest, bool dryRun, CancellationToken cancellationToken);

    /// <summary>Deletes one resource (`operations.md` "Deletion")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="options">Pass-through options - <see cref="DeletionOptions"/></param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    /// <returns>What the cluster said in full</returns>
    Task<Result> DeleteAsync(string context, ResourceType type, string? @namespace, string name, DeletionOptions options, CancellationToken cancellationToken);

    /// <summary>Reads a resource's desired replicas and how many of those exist (`operations.md` "Versions and settings")</summary>
    /// <remarks>
    /// Never throws: a cluster that does not answer 2xx is <see cref="ReplicasReading.Outcome"/>, and a reading that did not arrive says so.
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<ReplicasReading> ReadReplicasAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Applies a desired replica count - `kubectl scale` sends only the field (`operations.md` "Versions and settings"), kinds without a count are the same failure <see cref="ReadReplicasAsync"/> names</summary>
    /// <remarks>
    /// Even <c>0</c> is a value - nothing is changed unless the caller has typed one first (`operations.md` "Versions and settings").
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="replicas">The desired count</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<ReplicasReading> ScaleAsync(string context, ResourceType type, string? @namespace, string name, Replicas replicas, CancellationToken cancellationToken);

    /// <summary>
    /// Reads a Job's running tasks and how many of those run at once
    /// (`operations.md` "Versions and settings")
    /// </summary>
    /// <remarks>
    /// Never throws: a cluster that does not answer 2xx is <see cref="ReplicasReading.Outcome"/>, and a reading that did not arrive says so.
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<ReplicasReading> ReadParallelismAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>
    /// Applies a Job's running-task count (`operations.md` "Versions and settings"), kinds
    /// without one are the same failure <see cref="ReadParallelismAsync"/> names
    /// </summary>
    /// <remarks>
    /// Even <c>0</c> is a value - nothing is changed unless the caller has typed one first (`operations.md` "Versions and settings").
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="parallelism">The desired count</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<ReplicasReading> SetParallelismAsync(string context, ResourceType type, string? @namespace, string name, Replicas parallelism, CancellationToken cancellationToken);

    /// <summary>Reads a Horizontal Pod Autoscaler's declared lower and upper bounds</summary>
    /// <remarks>
    /// Never throws: a cluster that does not answer 2xx is the outcome, and a reading that did not arrive says so.
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">The autoscaler's own namespace</param>
    /// <param name="name">The resource's name</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<AutoscalerBoundsReading> ReadAutoscalerBoundsAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Applies the bounds - none given, nothing is changed (`operations.md` "Versions and settings")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The kind's identity and its write path</param>
    /// <param name="namespace">The autoscaler's own namespace</param>
    /// <param name="name">The resource's name</param>
    /// <param name="bounds">What to change - both optional</param>
    /// <param name="cancellationToken">Whether to stop waiting</param>
    Task<AutoscalerBoundsReading> SetAutoscalerBoundsAsync(string context, ResourceType type, string? @namespace, string name, AutoscalerBounds bounds, CancellationToken cancellationToken);

    /// <summary>Runs <c>kubectl rollout restart</c> - stamps the restart-at annotation on the pod template (`operations.md` "Restart")</summary>
    Task<Result> RestartAsync(string context, ResourceType type, string? @namespace, string name, DateTimeOffset at, CancellationToken cancellationToken);

    /// <summary>Runs <c>kubectl rollout pause</c> (`operations.md` "Pause and resume")</summary>
    Task<Result> PauseRolloutAsync(string context, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Runs <c>kubectl rollout resume</c> (`operations.md` "Pause and resume")</summary>
    Task<Result> ResumeRolloutAsync(string context, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Lists the revisions a workload has seen, in revision order (`operations.md` "Rollout status and history")</summary>
    Task<RevisionsReading> ListRevisionsAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Runs <c>kubectl rollout undo</c> to one of <see cref="ListRevisionsAsync"/>'s revisions (`operations.md` "Rollout status and history")</summary>
    Task<Result> RollBackAsync(string context, ResourceType type, string? @namespace, string name, long revision, CancellationToken cancellationToken);

    /// <summary>Watches resources (<c>MAIN.md</c> "Live details")</summary>
    /// <remarks>
    /// The matching stream is the only source of updates after the first read - no polling (<c>descriptors.md</c> "Cache and refresh").
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">Watch one resource of the kind rather than the kind</param>
    /// <param name="labels">A label filter - standard Kubernetes label selector syntax</param>
    /// <param name="version">The version the watch starts from (<c>MAIN.md</c> "Required Data")</param>
    IAsyncEnumerable<ResourceEvent> WatchAsync(string context, ResourceKind kind, string? @namespace, string? name, string? labels, string version, CancellationToken cancellationToken);

    /// <summary>Watches metadata only (<c>MAIN.md</c> "Required Data")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">Watch one resource of the kind rather than the kind</param>
    /// <param name="version">The version the watch starts from (<c>MAIN.md</c> "Required Data")</param>
    IAsyncEnumerable<ResourceEvent> WatchMetadataAsync(string context, ResourceKind kind, string? @namespace, string? name, string version, CancellationToken cancellationToken);

    /// <summary>Watches one resource's full manifest (<c>MAIN.md</c> "Required Data")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The resource's kind</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The resource's name</param>
    /// <param name="version">The version the watch starts from (<c>MAIN.md</c> "Required Data")</param>
    IAsyncEnumerable<ResourceEvent> WatchManifestAsync(string context, ResourceKind kind, string? @namespace, string name, string version, CancellationToken cancellationToken);

    /// <summary>Reads a selector resource, one value per key (<c>descriptors.md</c> "Required Data")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="type">The selector's kind and where it lives</param>
    /// <param name="namespace">Empty for the cluster-scoped ones</param>
    /// <param name="name">The selector's name</param>
    Task<SelectorReading> ReadSelectorAsync(string context, ResourceType type, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Lists a pod's containers (<c>logs.md</c> "Logs Tab")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="namespace">The pod's namespace</param>
    /// <param name="pod">The pod's name</param>
    Task<PodContainersReading> ListContainersAsync(string context, string? @namespace, string pod, CancellationToken cancellationToken);

    /// <summary>Streams a container's log (<c>logs.md</c> "Functionality")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="namespace">The pod's namespace</param>
    /// <param name="pod">The pod's name</param>
    /// <param name="container">The container</param>
    /// <param name="tailLines">0 for "All" - an empty log still delivers <see cref="PodLogEntryKind.NotStarted"/>'s reason, which is where the console says why (<c>logs.md</c> "Attention")</param>
    /// <param name="previous">The previous container instance instead of the current one (<c>logs.md</c> "Attention")</param>
    /// <param name="timestamps">RFC 3339 prefixes, which is what Copy keeps (<c>logs.md</c> "Copy")</param>
    IAsyncEnumerable<PodLogEntry> FollowLogAsync(string context, string? @namespace, string pod, string container, int tailLines, bool previous, bool timestamps, CancellationToken cancellationToken);

    /// <summary>Reads a container's log in full, as it stands (<c>logs.md</c> "Copy")</summary>
    /// <remarks>
    /// The copy's own body - the same read as a follow, without the follow.
    /// </remarks>
    /// <param name="context">The opened context's name</param>
    /// <param name="namespace">The pod's namespace</param>
    /// <param name="pod">The pod's name</param>
    /// <param name="container">The container</param>
    /// <param name="previous">The previous container instance instead of the current one</param>
    /// <param name="timestamps">RFC 3339 prefixes</param>
    Task<PodLogReading> ReadLogAsync(string context, string? @namespace, string pod, string container, bool previous, bool timestamps, CancellationToken cancellationToken);

    /// <summary>The ports a workload declares (<c>ports.md</c> "Ports Tab"), shown before anything is forwarded</summary>
    Task<Forwarding.DeclaredPortsReading> ListPortsAsync(string context, Domain.Forwarding.ForwardTargetKind kind, string? @namespace, string name, CancellationToken cancellationToken);

    /// <summary>Which pod a forward uses (`ports.md` "Route Detection")</summary>
    /// <param name="context">The opened context's name</param>
    /// <param name="kind">The kind the forward was started from</param>
    /// <param name="namespace">The workload's namespace</param>
    /// <param name="name">The workload's name</param>
    /// <param name="port">The remote port</param>
    Task<Forwarding.ForwardResolution> ResolveForwardAsync(string context, Domain.Forwarding.ForwardTargetKind kind, string? @namespace, string name, int port, CancellationToken cancellationToken);

    /// <summary>Connects a byte stream to the remote port a resolved forward names (<c>ports.md</c> "Route Detection")</summary>
    /// <remarks>
    /// Holds the connection open until the stream closes or the cluster goes away (`operation-session.md` "After the operation starts").
    /// </remarks>
    Task<Result> ForwardAsync(string context, string? @namespace, string pod, int port, Stream connection, CancellationToken cancellationToken);

    /// <summary>Starts a pod terminal session (<c>terminals.md</c> "Lifecycle")</summary>
    Task<Terminals.PodExecution> ExecAsync(string context, string? @namespace, string pod, string? container, IReadOnlyList<string> command, TerminalSize size, CancellationToken cancellationToken);
}
