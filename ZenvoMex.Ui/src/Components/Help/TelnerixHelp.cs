/*
 * Defines eight string keys for help topics and pairs each one with a Kubernetes documentation
 * page when Register is called on a topics builder. Keys holds the same eight constants for
 * membership checks.
 */
using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Ui.Components.Help;

namespace ZenvoMex.Ui.Components.Help;

public static class TelnerixHelp
{
	public const string Restart = "telnerix.restart";
	public const string Undo = "telnerix.undo";
	public const string Delete = "telnerix.delete";
	public const string Scale = "telnerix.scale";
	public const string Parallelism = "telnerix.parallelism";
	public const string Autoscaler = "telnerix.autoscaler";
	public const string ServerSideApply = "telnerix.server-side-apply";
	public const string Kubernetes = "telnerix.kubernetes";

	/// <summary>
	/// Each chained Add pairs one constant with its page. A new constant must be added both here
	/// and to Keys, or the two will disagree.
	/// </summary>
	internal static void Register(HelpTopicsBuilder topics) => topics
		.Add(Restart,
			new Uri("https://kubernetes.io/docs/reference/kubectl/generated/kubectl_rollout/kubectl_rollout_restart/"))
		.Add(Undo,
			new Uri("https://kubernetes.io/docs/reference/kubectl/generated/kubectl_rollout/kubectl_rollout_undo/"))
		.Add(Delete,
			new Uri("https://kubernetes.io/docs/concepts/architecture/garbage-collection/#cascading-deletion"))
		.Add(Scale,
			new Uri("https://kubernetes.io/docs/reference/kubectl/generated/kubectl_scale/"))
		.Add(Parallelism,
			new Uri("https://kubernetes.io/docs/concepts/workloads/controllers/job/#controlling-parallelism"))
		.Add(Autoscaler,
			new Uri("https://kubernetes.io/docs/tasks/run-application/horizontal-pod-autoscale/"))
		.Add(ServerSideApply,
			new Uri("https://kubernetes.io/docs/reference/using-api/server-side-apply/"))
		.Add(Kubernetes,
			new Uri("https://kubernetes.io/docs/"));

	/// <summary>
	/// The ordinal comparer makes lookups case-sensitive and culture-independent, so
	/// "Telnerix.undo" is not a member while "telnerix.undo" is.
	/// </summary>
	internal static IReadOnlySet<string> Keys { get; } = new HashSet<string>(StringComparer.Ordinal)
	{
		Restart,
		Undo,
		Delete,
		Scale,
		Parallelism,
		Autoscaler,
		ServerSideApply,
		Kubernetes,
	};
}
