using ZenvoMex.Application.Clusters;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Metrics;

// Composes the cluster home page for the active context. The nodes and the pods are listed from the
// Kubernetes API while the metrics service is read for usage, and the three answers are reduced onto one
// page: the cluster figures and one line per node.
//
// The capacity shown is allocatable (what the nodes can take together), not capacity (what the machines
// hold before the control plane has its share), so the bars fill at what can be placed.

// The usage figures are left unknown when the metrics service did not measure, so a metrics service that
// is not there no longer reads as a cluster that was measured and found idle.
internal sealed class GetClusterOverviewHandler(IClusterGateway gateway, IDispatcher dispatcher)
  : IQueryHandler<GetClusterOverview, ClusterOverviewView>
{
  private readonly IClusterGateway _gateway = gateway;
  private readonly IDispatcher _dispatcher = dispatcher;

  public async Task<ClusterOverviewView> HandleAsync(
    GetClusterOverview query,
    CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(query);

    // All three reads start here before any is awaited, so the node list, the pod list and the
    // metrics read run at the same time. Awaiting each call on its own line would run them one
    // after another.
    var nodes = _gateway.ListAsync(query.Context, ResourceKinds.Nodes, cancellationToken: cancellationToken);
    var pods = _gateway.ListAsync(query.Context, ResourceKinds.Pods, cancellationToken: cancellationToken);
    var usage = _dispatcher.QueryAsync(new ReadResourceUsage { Context = query.Context }, cancellationToken);

    var nodesDone = await nodes;
    var podsDone = await pods;
    var measured = await usage;

    // Pods that ran to the end no longer hold what they requested, so their usage readings are left out
    // of the requested and used figures.
    var nodesHere = nodesDone.Items.OfType<NodeSnapshot>().ToList();
    var podsHere = podsDone.Items.OfType<PodSnapshot>().ToList();
    var ended = podsHere
      .Where(static pod => pod.Phase is "Succeeded" or "Failed")
      .Select(static pod => (Namespace: pod.Namespace ?? string.Empty, pod.Name))
      .ToHashSet();
    // The ended pods are keyed by namespace and name, with a null namespace turned into the empty
    // string. A reading counts as ended only when both parts match.
    var usedPods = measured.Pods.Where(pod => !ended.Contains((pod.Namespace, pod.Name))).ToList();

    var usageMeasured = measured.Availability == UsageAvailabilityKind.Available;
    // GroupBy keeps the first reading when a node name repeats. ToDictionary alone would throw on
    // a duplicate key.
    var usedNodes = measured.Nodes
      .GroupBy(static node => node.Name, StringComparer.Ordinal)
      .ToDictionary(static node => node.Key, static node => node.First(), StringComparer.Ordinal);

    // A refusal to list nodes can come from the metrics read or from the node list itself. In
    // either case the node figures cannot be trusted, so allocatable shows 0 and usage is summed
    // from the pods instead.
    var nodesForbidden = measured.NodesForbidden || nodesDone.Outcome.Error?.Code == "resource.forbidden";

    // When nodes are refused, that node error is already shown through NodesForbidden. The refusal
    // then falls back to the pod list's error, if there is one.
    return new ClusterOverviewView
    {
      Availability = measured.Availability,
      Refusal = ((nodesForbidden ? null : nodesDone.Outcome.Error) ?? podsDone.Outcome.Error) is { } refusal
        ? ResourceViews.RefusalOf(refusal)
        : null,
      NodesForbidden = nodesForbidden,
      Nodes = new ClusterNodesView
      {
        Total = nodesHere.Count,
        Ready = nodesHere.Count(static node => node.Ready),
        NotReady = nodesHere.Count(static node => !node.Ready),
        Unschedulable = nodesHere.Count(static node => node.Unschedulable)
      },
      Pods = PodsOf(podsHere),
      Cpu = new ClusterCapacityView
      {
        Allocatable = nodesForbidden ? 0 : measured.Nodes.Sum(static node => node.AllocatableCpuMillicores),
        Requested = usedPods.Sum(static pod => pod.CpuRequestMillicores ?? 0),
        Used = usageMeasured
          ? nodesForbidden
            ? SumOf(usedPods.Select(static pod => pod.CpuMillicores))
            : SumOf(measured.Nodes.Select(static node => node.CpuMillicores))
          : null
      },
      Memory = new ClusterCapacityView
      {
        Allocatable = nodesForbidden ? 0 : measured.Nodes.Sum(static node => node.AllocatableMemoryBytes),
        Requested = usedPods.Sum(static pod => pod.MemoryRequestBytes ?? 0),
        Used = usageMeasured
          ? nodesForbidden
            ? SumOf(usedPods.Select(static pod => pod.MemoryBytes))
            : SumOf(measured.Nodes.Select(static node => node.MemoryBytes))
          : null
      },
      NodeList = nodesHere.Select(node => NodeOf(
          node,
          usedNodes.GetValueOrDefault(node.Name),
          usageMeasured))
        .ToList()
    };
  }

  private static ClusterPodsView PodsOf(IReadOnlyList<PodSnapshot> pods)
  {
    // A pod judged Failing is counted once, as Failed, whatever its phase, so a Failing pod in Succeeded
    // is not counted as Succeeded too. Phases other than these make Total exceed the sum of the
    // counts.
    var failing = pods.Where(static pod => ResourceStatus.Of(pod).Health == ResourceHealth.Failing).ToHashSet();
    var healthy = pods.Where(pod => !failing.Contains(pod)).ToList();

    return new ClusterPodsView
    {
      Total = pods.Count,
      Running = healthy.Where(static pod => pod.Phase == "Running").Count(),
      Pending = healthy.Where(static pod => pod.Phase == "Pending").Count(),
      Failed = failing.Count,
      Succeeded = healthy.Where(static pod => pod.Phase == "Succeeded").Count(),
      Restarts = pods.Sum(static pod => pod.Containers.Sum(static container => (long)container.RestartCount))
    };
  }

  /// <summary>
  /// The request shares do not depend on whether the metrics service measured, so they still show
  /// when usage is unknown. A node with no reading gets null shares and zero pods.
  /// </summary>
  private static NodeOverviewView NodeOf(
    NodeSnapshot node,
    NodeUsageView? usage,
    bool measured)
  {
    var status = ResourceStatus.Of(node);

    return new NodeOverviewView
    {
      Name = node.Name,
      Health = Enum.Parse<ZenvoMex.Contracts.Resources.ResourceHealth>(status.Health.ToString()),
      Status = status.Text ?? string.Empty,
      Ready = node.Ready,
      CpuMillicores = measured ? usage?.CpuMillicores : null,
      MemoryBytes = measured ? usage?.MemoryBytes : null,
      CpuOfAllocatable = PartOf(measured ? usage?.CpuMillicores : null, usage?.AllocatableCpuMillicores),
      MemoryOfAllocatable = PartOf(measured ? usage?.MemoryBytes : null, usage?.AllocatableMemoryBytes),
      CpuRequestedOfAllocatable = PartOf(usage?.RequestedCpuMillicores, usage?.AllocatableCpuMillicores),
      MemoryRequestedOfAllocatable = PartOf(usage?.RequestedMemoryBytes, usage?.AllocatableMemoryBytes),
      Pods = usage?.Pods ?? 0,
      AllocatablePods = usage?.AllocatablePods ?? 0
    };
  }

  // Part of the whole with the whole belonging to the node, as a fraction — null when either is unknown,
  // so a bar is not drawn where no measure is.
  private static double? PartOf(long? part, long? whole) =>
    part is { } numerator && whole is > 0 ? (double)numerator / whole.Value : null;

  // Unknown when nothing at all is known — zero would mean a cluster genuinely at rest, which no measured
  // reading claims.
  private static long? SumOf(IEnumerable<long?> amounts) =>
    amounts.Aggregate((long?)null, (sum, amount) => amount is { } value ? (sum ?? 0) + value : sum);
}
