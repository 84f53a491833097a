using ZenvoMex.Application.Clusters;

namespace ZenvoMex.Application.Timeline;

/// <summary>
/// The hand-over of the recording of the clusters' timelines between the windows of the same cluster.
/// </summary>
internal sealed class TimelineRecordingHolders : WindowHolders<TimelineRecorders>
{
}
