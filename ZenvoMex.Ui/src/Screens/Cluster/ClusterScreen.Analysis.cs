using Jalronor.Sdk.Application.Operations;
using Jalronor.Sdk.Ui.Components.Analysis;
using ZenvoMex.Application.Triage;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.Metrics;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Workloads;
using Microsoft.AspNetCore.Components;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
