namespace ZenvoMex.Ui.Screens.Cluster;

using Contracts.Logs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Logs;
using ZenvoMex.Ui.Components.Logs;

/// <summary>
///     A stream query of: follow a workload's logs, mirroring what it writes
///     into a display of its own, where what a source picked out is coloured as what it is.
/// </summary>
internal sealed record FollowWorkloadLogInto : IStreamQuery<WorkloadLogEvent>
{
	/// <summary>The follow.</summary>
	public required FollowWorkloadLog Follow { get; init; }

	/// <summary>What the log is merged into.</summary>
	public required LogLines Lines { get; init; }

	/// <summary>The sources of what is shown, with their colours.</summary>
	public required PodSources Sources { get; init; }
}
