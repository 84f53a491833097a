using Jalronor.Sdk.Ui.Components.Shell;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.DesiredState;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Triage;
using ZenvoMex.Application.Workloads;
using ZenvoMex.Contracts.Autoscalers;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.DesiredState;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Rbac;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Analysis;
using ZenvoMex.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Ui.Components.Manifest;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Rbac;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Workloads;
using ZenvoMex.Ui.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
