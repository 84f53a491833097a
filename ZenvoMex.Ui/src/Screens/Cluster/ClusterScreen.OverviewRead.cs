using ZenvoMex.Application.Metrics;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Ui.Components.Metrics;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
