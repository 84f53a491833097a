namespace ZenvoMex.Contracts.Metrics;

// One workload's health and restart signal, with the resource usage of each of its
// containers read against their requests.
public sealed record WorkloadMetricsView
{
	// The workload's kind, e.g. "Deployment", "StatefulSet", "DaemonSet", "ReplicaSet", "Job".
	public required string Kind { get; init; }
	public required string Namespace { get; init; }
	public required string Name { get; init; }

	// False means nothing matched the name, which the UI renders as "gone".
	public bool Exists { get; init; } = true;

	// Exactly one side is present: availability for controllers, completion for Jobs.
	public int? Ready { get; init; }
	public int? Desired { get; init; }

	/// <summary>
	/// Defaults to empty rather than null, so a view built without a phase still carries a string.
	/// </summary>
	public string Phase { get; init; } = string.Empty;
	public int Pods { get; init; }

	// The restart signal: how often it happened, and what the last restart was.
	public long Restarts { get; init; }
	/// <summary>
	/// Both default to empty rather than null, so a consumer tests for emptiness, not null, before
	/// showing the last restart.
	/// </summary>
	public string LastTerminationReason { get; init; } = string.Empty;
	public string LastTerminationContainer { get; init; } = string.Empty;

	// Per container rather than rolled up: one hot sidecar should show even when the
	// workload total looks healthy.
	public IReadOnlyList<ContainerMetricsView> Containers { get; init; } = [];
}
