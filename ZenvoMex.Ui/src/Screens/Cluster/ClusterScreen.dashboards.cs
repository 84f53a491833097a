using System.Collections.Immutable;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Application.Triage;
using ZenvoMex.Application.Workloads;
using Microsoft.AspNetCore.Components;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Manifest;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Workloads;
using ZenvoMex.Ui.Models;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Rbac;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Rbac;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Rbac;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
