using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Logs;
using ZenvoMex.Contracts.Logs;
using ZenvoMex.Ui.Components.Logs;

namespace ZenvoMex.Ui.Screens.Cluster;

// Follow the log into the Log panel. Lines and the end of the log are written into the
// log view's buffer directly; any other event is passed on to the caller.
internal sealed record FollowPodLogInto : IStreamQuery<PodLogEvent>
{
    public required FollowPodLog Follow { get; init; }
    public required LogLines Lines { get; init; }
}

internal sealed class FollowPodLogIntoHandler(IDispatcher dispatcher)
    : IStreamQueryHandler<FollowPodLogInto, PodLogEvent>
{
    private readonly IDispatcher _dispatcher = dispatcher;

    public async IAsyncEnumerable<PodLogEvent> Handle(
        FollowPodLogInto query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        await foreach (var item in _dispatcher.Stream<PodLogEvent>(query.Follow, cancellationToken)
            .ConfigureAwait(false))
        {
            // Stops between items even if the inner stream does not observe the token itself.
            cancellationToken.ThrowIfCancellationRequested();

            switch (item)
            {
                case LogLine line:
                    // Number is set to 0 here; these lines are written into the view's buffer and
                    // never reach the caller.
                    query.Lines.Append(new LogViewLine { Number = 0, Text = line.Text, At = line.At });
                    continue;
                case LogEnded:
                    // Marks the view's buffer as ended; the event is not yielded on.
                    query.Lines.End();
                    continue;
            }

            // Only events other than lines and the end marker get here.
            yield return item;
        }
    }
}
