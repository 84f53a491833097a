using Jalronor.Sdk.Application.Operations;
using Jalronor.Sdk.Desktop.Ui.Operations;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Kit;
using Jalronor.Sdk.Ui.Components.Analysis;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Terminals;
using Jalronor.Sdk.Ui.Components.Validation;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Display;
using Jalronor.Sdk.Ui.Primitives.Display.Icons;
using Jalronor.Sdk.Ui.Primitives.Display.Logos;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Tokens;
using ZenvoMex.Application.Autoscalers;
using ZenvoMex.Application.Dashboards;
using ZenvoMex.Application.Metrics;
using ZenvoMex.Application.Resources;
using ZenvoMex.Application.Triage;
using ZenvoMex.Application.Workloads;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Dashboards;
using ZenvoMex.Contracts.Autoscalers;
using ZenvoMex.Contracts.Events;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Rbac;
using ZenvoMex.Contracts.ClusterOverview;
using ZenvoMex.Contracts.Treemap;
using ZenvoMex.Contracts.Workloads;
using ZenvoMex.Ui.Components;
using ZenvoMex.Ui.Components.Charts;
using ZenvoMex.Ui.Components.Dashboards;
using ZenvoMex.Application.DesiredState;
using ZenvoMex.Application.DesiredState.Support;
using ZenvoMex.Contracts.DesiredState;
using ZenvoMex.Application.Storage;
using ZenvoMex.Contracts.Storage;
using ZenvoMex.Ui.Components.Manifest;
using ZenvoMex.Ui.Components.Metrics;
using ZenvoMex.Ui.Components.Overlays;
using ZenvoMex.Ui.Components.Pods;
using ZenvoMex.Ui.Components.Rbac;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Components.Workloads;
using ZenvoMex.Ui.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

public partial class ClusterScreen
{
}
