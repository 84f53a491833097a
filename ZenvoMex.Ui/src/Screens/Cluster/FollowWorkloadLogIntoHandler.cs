/*
 * Follows a workload's log stream through the dispatcher. Each log line, pod join, pod leave and
 * pod log end becomes a LogViewLine appended to query.Lines, and pod sources are tracked in
 * query.Sources. These four event kinds are consumed here and are not yielded.
 */
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Ui.Components.Logs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.Localization;
using System.Runtime.CompilerServices;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// Deals the pod lines and the pod notices into the model, in order, until the stream drops or the caller stops asking.
/// </summary>
/// <remarks>Any other event is passed on to the caller.</remarks>
internal sealed class FollowWorkloadLogIntoHandler(IDispatcher dispatcher, IStringLocalizer<ClusterScreen> text) : IStreamQueryHandler<FollowWorkloadLogInto, WorkloadLogEvent>
{
	private readonly IDispatcher _dispatcher = dispatcher;
	private readonly IStringLocalizer<ClusterScreen> _text = text;

	public async IAsyncEnumerable<WorkloadLogEvent> Handle(FollowWorkloadLogInto query, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);

		// The await using disposes the upstream enumerator when the loop ends, throws, or the
		// caller abandons this stream. ConfigureAwait(false) keeps the awaits off any captured
		// context.
		await using ConfiguredCancelableAsyncEnumerable<WorkloadLogEvent>.Enumerator enumerator = _dispatcher.Stream(query.Follow, cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();
		while (await enumerator.MoveNextAsync())
		{
			WorkloadLogEvent received = enumerator.Current;
			// The token is checked after an item arrives, so once it is cancelled that event is
			// neither appended nor yielded.
			cancellationToken.ThrowIfCancellationRequested();

			switch (received)
			{
				case WorkloadLogLine line:
					query.Lines.Append(new LogViewLine { Number = 0, Text = line.Text, At = line.At, Source = query.Sources.Of(line.Pod) });
					continue;
				case WorkloadPodJoined joined:
					// The result is discarded, so the call runs only for its effect on
					// query.Sources, before the join notice is added.
					query.Sources.Of(joined.Pod);
					query.Lines.Append(Notice(_text["Cluster_Logs_PodJoined", PodSources.SuffixOf(joined.Pod)]));
					continue;
				case WorkloadPodLeft left:
					query.Lines.Append(Notice(_text["Cluster_Logs_PodLeft", PodSources.SuffixOf(left.Pod)]));
					continue;
				case WorkloadPodLogEnded ended:
					// A Forbidden refusal gets the forbidden wording, any other refusal gets the
					// failed wording with its Message, and no refusal gets the plain ended
					// wording.
					query.Lines.Append(Notice(ended.Refusal is { } refusal
						? refusal.Kind == PodLogRefusalKind.Forbidden
							? _text["Cluster_Logs_PodLogForbidden", PodSources.SuffixOf(ended.Pod)]
							: _text["Cluster_Logs_PodLogFailed", PodSources.SuffixOf(ended.Pod), refusal.Message]
						: _text["Cluster_Logs_PodLogEnded", PodSources.SuffixOf(ended.Pod)]));
					continue;
			}

			yield return received;
		}
	}

	/// <summary>
	/// Keeps the resource key in Message beside the formatted text and flags the row as a notice.
	/// </summary>
	private static LogViewLine Notice(LocalizedString said) =>
		new()
		{
			Number = 0,
			Text = said.Value,
			Message = said.Name,
			IsNotice = true
		};
}
