using ZenvoMex.Application.Clusters;

namespace ZenvoMex.Application.Metrics;

/// <summary>
/// The hand-over of the sampling of the clusters' usage between the windows of the same cluster.
/// </summary>
internal sealed class UsageSamplingHolders : WindowHolders<UsageSamplers>
{
}
