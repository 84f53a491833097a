/*
 * Maps a built-in kind's name and a resource category to display wording from the cluster screen's
 * string localizer. Each arm indexes the localizer with a fixed key, and the LocalizedString
 * converts implicitly to its Value string. BuiltIn matches with the switch's ordinal,
 * case-sensitive string comparison, so "Pods" finds its wording while "pods" or "Pod" returns
 * null, which leaves the fallback label to the caller. The two methods share no state and can be
 * called in any order.
 */
using ZenvoMex.Contracts.Resources;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The one wording a built-in kind and a category show.
/// </summary>
internal static class KindLabels
{
	/// <summary>The wording for a built-in kind's own name, or <see langword="null"/> for one not in the closed set below.</summary>
	public static string? BuiltIn(IStringLocalizer<ClusterScreen> text, string name) =>
		name switch
		{
			"Pods" => text["Cluster_Kind_Pods"],
			"Deployments" => text["Cluster_Kind_Deployments"],
			"ReplicaSets" => text["Cluster_Kind_ReplicaSets"],
			"StatefulSets" => text["Cluster_Kind_StatefulSets"],
			"DaemonSets" => text["Cluster_Kind_DaemonSets"],
			"Jobs" => text["Cluster_Kind_Jobs"],
			"CronJobs" => text["Cluster_Kind_CronJobs"],
			"HorizontalPodAutoscalers" => text["Cluster_Kind_HorizontalPodAutoscalers"],
			"Services" => text["Cluster_Kind_Services"],
			"Endpoints" => text["Cluster_Kind_Endpoints"],
			"Ingresses" => text["Cluster_Kind_Ingresses"],
			"NetworkPolicies" => text["Cluster_Kind_NetworkPolicies"],
			"ConfigMaps" => text["Cluster_Kind_ConfigMaps"],
			"Secrets" => text["Cluster_Kind_Secrets"],
			"PersistentVolumeClaims" => text["Cluster_Kind_PersistentVolumeClaims"],
			"PersistentVolumes" => text["Cluster_Kind_PersistentVolumes"],
			"ServiceAccounts" => text["Cluster_Kind_ServiceAccounts"],
			"Roles" => text["Cluster_Kind_Roles"],
			"RoleBindings" => text["Cluster_Kind_RoleBindings"],
			"ClusterRoles" => text["Cluster_Kind_ClusterRoles"],
			"ClusterRoleBindings" => text["Cluster_Kind_ClusterRoleBindings"],
			"Nodes" => text["Cluster_Kind_Nodes"],
			"Namespaces" => text["Cluster_Kind_Namespaces"],
			"Events" => text["Cluster_Kind_Events"],
			_ => null
		};

	/// <summary>
	/// Every category other than the six named ones falls to the Cluster wording, including a value
	/// outside the enum's declared members. Because the switch has no unmatched case, this method
	/// returns a string for every input rather than null.
	/// </summary>
	public static string Category(IStringLocalizer<ClusterScreen> text, ResourceCategory category) =>
		category switch
		{
			ResourceCategory.Workloads => text["Cluster_Category_Workloads"],
			ResourceCategory.Network => text["Cluster_Category_Network"],
			ResourceCategory.Configuration => text["Cluster_Category_Configuration"],
			ResourceCategory.Storage => text["Cluster_Category_Storage"],
			ResourceCategory.AccessControl => text["Cluster_Category_AccessControl"],
			ResourceCategory.Custom => text["Cluster_Category_Custom"],
			_ => text["Cluster_Category_Cluster"]
		};
}
