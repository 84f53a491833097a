using ZenvoMex.Application.Workloads;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Shell;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
