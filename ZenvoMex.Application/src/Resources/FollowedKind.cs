using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Whether one event extends the stream that was opened or cuts it in two (<c>resources.md</c> "Events")</summary>
internal enum FollowedKind
{
    /// <summary>A list or watch event - put into the stream</summary>
    Listed,

    /// <summary>The resource changed between the begin event and the list event - the current list is read again before it is put in</summary>
    Changed,

    /// <summary>The stream was interrupted (`resources.md#events`) - the status is shown until the result fixes it</summary>
    Interrupted,

    /// <summary>Another <see cref="ResourceEventKind.Opened"/> - the stream starts over</summary>
    Resumed,
}
