using Jalronor.Sdk.Composition;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Contracts.Terminals;
using ZenvoMex.Contracts.Timeline;
using ZenvoMex.Contracts.Topology;
using ZenvoMex.Domain.Sessions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using TelnerixMetrics = ZenvoMex.Domain.Metrics;
using UsageWindowUi = ZenvoMex.Contracts.Metrics.UsageWindow;
using TelnerixTimeline = ZenvoMex.Domain.Timeline;
using TimelineFiltersUi = ZenvoMex.Ui.Components.Timeline.TimelineFilters;
using ClusterTimelineDrawing = ZenvoMex.Ui.Components.Timeline.ClusterTimelineDrawing;
using ClusterOverview = ZenvoMex.Ui.Components.Metrics.ClusterOverview;
using ClusterTopology = ZenvoMex.Ui.Components.Topology.ClusterTopology;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen
{
	private RenderFragment NoticeOf(TerminalTab tab)
	{
		RenderFragment? retry = BannerLink(Text["Cluster_Terminal_Reopen"], EventCallback.Factory.Create(this, () => ReopenAsync(tab)));

		// The shell has ended, with its exit code when it left one.
		if (tab.Ended)
		{
			int? code = tab.ExitCode;

			LocalizedString message = code is { } exit
				? Text["Cluster_Terminal_Ended", exit.ToString(global::System.Globalization.CultureInfo.CurrentCulture)]
				: Text["Cluster_Terminal_EndedWithoutCode"];

			return InlineBanner(BannerKind.Info, message, null, [retry],
				code is { } exitCode ? new Dictionary<string, object?> { ["data-code"] = exitCode.ToString(global::System.Globalization.CultureInfo.InvariantCulture) } : null);
		}

		// With neither an end nor a refusal there is no notice.
		return tab.Refusal?.Kind switch
		{
			PodTerminalRefusalKind.Forbidden =>
				InlineBanner(BannerKind.Warning, Text["Cluster_Terminal_Forbidden", tab.Title], null, [], null),

			// No shell at all is not something pressing Reopen again can change.
			PodTerminalRefusalKind.ShellNotFound =>
				InlineBanner(BannerKind.Warning, Text["Cluster_Terminal_NoShell"], null, [], null),

			PodTerminalRefusalKind.ContainerNotRunning =>
				InlineBanner(BannerKind.Warning, Text["Cluster_Terminal_NotRunning", tab.Container], null, [retry], null),

			PodTerminalRefusalKind.AbsentPod =>
				InlineBanner(BannerKind.Warning, Text["Cluster_Terminal_NotFound", tab.Title], null, [], null),

			_ when tab.Refusal is { } refused =>
				InlineBanner(BannerKind.Error, Text["Cluster_Terminal_Failed", tab.Title], refused.Message, [retry], null),

			_ => null
		};
	}
}

public sealed partial class ClusterScreen
{
	/// <summary>The fixed leaf the Resources tree links out to.</summary>
	private TreeItem TimelineLeaf => new() { Key = TheTimeline, Label = Text["Cluster_Timeline"], Icon = "general/history" };

	/// <summary>
	/// The row action opening the Timeline limited to one resource kind. A kind outside
	/// the core catalogue has no timeline.
	/// </summary>
	private EventCallback<ResourceSummaryView> TimelineOf(ResourceTab tab)
	{
		// Returning the default callback leaves the row action with nothing to invoke for a custom
		// kind.
		if (tab.Kind.IsCustom)
		{
			return default;
		}

		return EventCallback.Factory.Create<ResourceSummaryView>(this, row =>
			OpenTimeline(new TimelineResourceView { Kind = tab.Kind.ManifestKind, Namespace = row.Namespace, Name = row.Name }));
	}

	/// <summary>The tab label: named by its focus exactly as the topology tab is.</summary>
	private string LabelOf(TimelineTab tab) =>
		Text["Cluster_TimelineOf", tab.Focus?.Name ?? Session.Namespace ?? Text["Cluster_AllNamespaces"]];

	private TimelineTab OpenTimeline()
	{
		// The one with no focus is the cluster-wide one, and it is the same everywhere.
		if (Tabs.OfType<TimelineTab>().FirstOrDefault(tab => tab.Focus is null) is { } opened)
		{
			SelectTab(opened);

			return opened;
		}

		// The unfocused tab takes the nodes' kind.
		var tab = new TimelineTab { Kind = TheKindOfTheNodes, Names = this };

		_editor.Open(tab);
		Watch(tab);

		return tab;
	}

	/// <summary>
	/// One resource's history, centred on a moment when one is given. Another request for
	/// the same resource reuses its tab.
	/// </summary>
	/// <param name="key">The entry to mark at that moment.</param>
	private void OpenTimeline(TimelineResourceView focus, DateTimeOffset? at = null, string? key = null)
	{
		var opened = new TimelineTab { Kind = KindOfTimeline(focus), Focus = focus, Names = this };

		// The key is compared on a tab built for the request and thrown away when an equal one is
		// already open.
		if (Tabs.OfType<TimelineTab>().FirstOrDefault(tab => tab.Key == opened.Key) is not { } tab)
		{
			tab = opened;
			// Centred before it is opened, so its first reading is already at the requested
			// moment.
			Centre(tab, at, key);
			_editor.Open(tab);
			Watch(tab);

			return;
		}

		SelectTab(tab);

		// Without a moment the open tab is only selected, and its window and following stay as
		// they were.
		if (at is not null)
		{
			Centre(tab, at, key);
			KeepTheSession();
			ReadTheTimelineNow(tab);
		}
	}

	/// <summary>
	/// Stops following and centres the window on the moment, marking it; nothing changes
	/// without one.
	/// </summary>
	private static void Centre(TimelineTab tab, DateTimeOffset? at, string? key = null)
	{
		if (at is not { } stamp)
		{
			return;
		}

		// Following would move the end back to now on the next read and lose the moment, so it is
		// turned off first.
		tab.Following = false;
		// Putting the end half a window past the moment centres it: with a one-hour window the end
		// lands thirty minutes after the stamp.
		tab.End = stamp + ClusterOverview.SpanOf(tab.Window) / 2;
		tab.Pick = stamp;
		tab.PickKey = key;
	}

	private void OpenTheTimelineOf(FindingView finding) =>
		OpenTimeline(new TimelineResourceView { Kind = finding.Kind, Namespace = finding.Namespace, Name = finding.Name }, finding.At);

	private void OpenTheTimelineOf(TimelineEntryView entry) =>
		OpenTimeline(entry.Resource, entry.Start, entry.Key);

	private void OpenTheTimelineOf(TopologyResourceView resource) =>
		OpenTimeline(new TimelineResourceView { Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name });

	/// <summary>The namespace-wide timeline opened limited to its problems, making one if there is none.</summary>
	private void OpenTheWarnings()
	{
		TimelineTab tab = OpenTimeline();

		// Already limited to warnings: nothing to save or read again.
		if (tab.Filters.WarningsOnly)
		{
			return;
		}

		tab.Filters = tab.Filters with { WarningsOnly = true };
		KeepTheSession();
		ReadTheTimelineNow(tab);
	}

	/// <summary>The Timeline node and its tab; an empty tab is harmless when Dashboard has navigated here before a connection exists.</summary>
	private void RevealTimeline()
	{
		this.Show("resources");
		OpenTimeline();
		_treeSelected = TheTimeline;
	}

	/// <summary>Rebuilt at the last window, end and filters.</summary>
	private TimelineTab Reopen(TimelineSessionTab kept)
	{
		TimelineResourceView? focus = kept.Focus switch
		{
			TelnerixTimeline.TimelineResource resource => new TimelineResourceView { Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name },
			_ => null
		};

		var tab = new TimelineTab
		{
			Kind = focus is null ? TheKindOfTheNodes : KindOfTimeline(focus),
			Focus = focus,
			Names = this,
			Window = Enum.Parse<UsageWindowUi>(kept.Window.ToString()),
			Following = kept.Following || kept.End is null,
			End = kept.Following ? null : kept.End,
			Filters = ViewOf(kept.Filters)
		};

		Watch(tab);

		return tab;
	}

	/// <summary>What is owed at the next save, when the tab is still this cluster's.</summary>
	private static TelnerixTab KeptOf(TimelineTab tab)
	{
		TimelineResourceView? focus = tab.Focus;

		TelnerixTimeline.TimelineResource? resource = focus is null
			? null
			: TelnerixTimeline.TimelineResource.Of(focus.Kind, focus.Namespace, focus.Name);

		return TelnerixTab.OfTimeline(
			resource,
			Enum.Parse<TelnerixMetrics.UsageWindow>(tab.Window.ToString()),
			tab.Following ? null : tab.End,
			new TimelineFilters
			{
				WarningsOnly = tab.Filters.WarningsOnly,
				Events = tab.Filters.Events,
				Rollouts = tab.Filters.Rollouts,
				Restarts = tab.Filters.Restarts,
				Scales = tab.Filters.Scales,
				Pods = tab.Filters.Pods,
				Nodes = tab.Filters.Nodes,
				Jobs = tab.Filters.Jobs,
				Text = tab.Filters.Text
			});
	}

	private static TimelineFiltersUi ViewOf(TimelineFilters kept) => new()
	{
		WarningsOnly = kept.WarningsOnly,
		Events = kept.Events,
		Rollouts = kept.Rollouts,
		Restarts = kept.Restarts,
		Scales = kept.Scales,
		Pods = kept.Pods,
		Nodes = kept.Nodes,
		Jobs = kept.Jobs,
		Text = kept.Text
	};

	/// <summary>The catalogue entry of the resource's own kind, or a built-in one for a kind the catalogue has not loaded.</summary>
	private ResourceKindView KindOfTimeline(TimelineResourceView resource) =>
		_kinds.FirstOrDefault(kind => !kind.IsCustom && kind.ManifestKind == resource.Kind)
		?? KindOf(new ResourceIdentity { ApiVersion = "v1", Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name });

	/// <summary>The namespace the history is read over: the focus's own, or the chosen one when there is no focus.</summary>
	private string? SpaceOf(TimelineTab tab) => tab.Focus is { } focus ? focus.Namespace : Session.Namespace;

	/// <summary>
	/// Starts reading for the current connection; a tab that has drawn nothing yet shows an
	/// empty picture at its window first.
	/// </summary>
	private void Watch(TimelineTab tab)
	{
		// Any reading for an earlier connection is cancelled first, so no result from the old
		// cluster reaches the tab.
		StopWatching(tab);

		// Without a connection the tab stays empty and unread; it is watched again once a
		// connection exists.
		if (Session.Connection is not { } connection)
		{
			return;
		}

		tab.ReadContext = connection.Context;

		// A tab that has never drawn shows an empty picture at its window at once, rather than
		// nothing while the first reading runs.
		if (tab.Latest.Of is null)
		{
			ClusterTimelineDrawing before = ClusterTimelineDrawing.Before(tab.Window, tab.Following, EndOf(tab), tab.Filters, tab.Sort);

			tab.Draw(_ => before);
		}

		ReadTheTimelineNow(tab);
	}

}

public sealed partial class ClusterScreen
{
	/// <summary>The end of the window: the kept one when not following, now otherwise.</summary>
	private DateTimeOffset EndOf(TimelineTab tab) =>
		!tab.Following && tab.End is { } end ? end : Time.GetUtcNow();

	private void ReadTheTimelineNow(TimelineTab tab) => _ = ReadTheTimelineNowAsync(tab);

	/// <summary>Reads the history again, letting go of any reading still under way.</summary>
	private async Task ReadTheTimelineNowAsync(TimelineTab tab)
	{
		if (tab.ReadContext is not { } context)
		{
			return;
		}

		// Cancels the previous reading so that an older, slower result cannot draw over this one.
		LetGo(tab.Reading);

		CancellationTokenSource reading = new();

		tab.Reading = reading;

		CancellationToken cancellationToken = reading.Token;

		try
		{
			if (await ReadTheTimelineAsync(tab, context, cancellationToken))
			{
				await DrawAsync(tab, cancellationToken);
			}
		}
		catch (OperationCanceledException) when (reading.IsCancellationRequested)
		{
			// Asked again, or the cluster or the name space changed, or the screen left.
		}
		catch (Exception exception)
		{
			tab.FailTheReading();

			await DispatchExceptionAsync(exception);
		}
	}

	/// <summary>
	/// What the session keeps on screen polls: the same reading the timeline tab's own
	/// timer runs.
	/// </summary>
	private Func<CancellationToken, Task<long>> RefreshOf(TimelineTab tab) =>
		tab.Refresh ??= cancellation => RefreshAsync(tab, cancellation);

	/// <summary>One poll of a following tab; a failure is reported on the renderer's own context.</summary>
	private async Task<long> RefreshAsync(TimelineTab tab, CancellationToken cancellationToken)
	{
		// Only a following tab with a connection is polled; a stopped tab keeps its window until
		// the user moves it.
		if (tab.ReadContext is not { } context || !tab.Following)
		{
			return 0;
		}

		try
		{
			if (await ReadTheTimelineAsync(tab, context, cancellationToken))
			{
				await DrawAsync(tab, cancellationToken);
			}
		}
		catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
		{
			// The poll was called off.
		}
		catch (Exception exception)
		{
			tab.FailTheReading();

			// The poll may run off the renderer's context, so the failure is reported through
			// InvokeAsync.
			await InvokeAsync(() => DispatchExceptionAsync(exception));
		}

		// The result is always zero, whether or not the poll read anything.
		return 0;
	}

	/// <summary>
	/// Wakes once for every timeline on screen. The tab's own clock tells which are due, so
	/// several of them do not read on top of one another.
	/// </summary>
	private void ReadTheTimelineDue()
	{
		DateTimeOffset now = Time.GetUtcNow();

		// A tab is due when its last reading is at least one interval old.
		DateTimeOffset due = now - TimelineInterval;

		foreach (ClusterTab each in Tabs)
		{
			// A tab that has never been read has no ReadAt and is skipped here; Watch reads it
			// straight away instead.
			if (each is TimelineTab { ReadContext: not null, Following: true, ReadAt: { } read } tab
				&& read <= due
				&& IsSelected(tab))
			{
				ReadTheTimelineNow(tab);
			}
		}
	}

	/// <summary>Reads again any unpinned tab whose name space no longer is the one chosen.</summary>
	private void FollowTheNamespaceInTheTimeline()
	{
		foreach (TimelineTab tab in Tabs.OfType<TimelineTab>())
		{
			// A focused tab reads its resource's own namespace, so only the unfocused ones follow
			// the chosen namespace.
			if (tab.Focus is null && tab.ReadContext is not null
				&& !string.Equals(tab.ReadNamespace, Session.Namespace, StringComparison.Ordinal))
			{
				// The selection belongs to the old namespace's entries, so it is cleared before
				// reading again.
				tab.Selected = null;
				ReadTheTimelineNow(tab);
			}
		}
	}
}

public sealed partial class ClusterScreen
{
	/// <summary>Draws again, reporting a failure rather than throwing it.</summary>
	private async Task DrawNowAsync(TimelineTab tab)
	{
		try
		{
			// Drawn under the screen's own leaving token, so a draw still running when the screen
			// closes is cancelled.
			await DrawAsync(tab, _leaving.Token);
		}
		catch (OperationCanceledException) when (_leaving.IsCancellationRequested)
		{
			// The screen is leaving.
		}
		catch (Exception exception)
		{
			await DispatchExceptionAsync(exception);
		}
	}

	/// <summary>Width and end owned by the tab.</summary>
	private Task ChooseTheWindowAsync(TimelineTab tab, UsageWindowUi window)
	{
		tab.Window = window;
		KeepTheSession();

		return ReadTheTimelineNowAsync(tab);
	}

	/// <summary>Back to the present, or stopping on what was already read.</summary>
	private Task FollowNowAsync(TimelineTab tab, bool following)
	{
		tab.Following = following;
		// Stopping keeps the end of what was last read, so the picture does not jump when
		// following is turned off.
		tab.End = following ? null : tab.Read.To;

		KeepTheSession();

		return ReadTheTimelineNowAsync(tab);
	}

	/// <summary>Moves by whole windows from the one last read, leaving following.</summary>
	private Task ShiftAsync(TimelineTab tab, int steps)
	{
		tab.Following = false;
		// Steps count whole windows, negative going back: from a read ending at noon, a one-hour
		// window and -2 steps end the next window at ten. With nothing read yet it moves from the
		// current end instead.
		tab.End = (tab.Read.Timeline is null ? EndOf(tab) : tab.Read.To) + ClusterOverview.SpanOf(tab.Window) * steps;

		KeepTheSession();

		return ReadTheTimelineNowAsync(tab);
	}

	private Task FilterTheTimelineAsync(TimelineTab tab, TimelineFiltersUi filters)
	{
		tab.Filters = filters;
		KeepTheSession();

		return ReadTheTimelineNowAsync(tab);
	}

	private Task OrderTheTimelineAsync(TimelineTab tab, global::Jalronor.Sdk.Ui.Components.Tables.TableSort sort)
	{
		tab.Sort = sort;

		// An ordering does not owe a reading, because every event rides along.
		return DrawNowAsync(tab);
	}

	private static void SelectInTheTimeline(TimelineTab tab, string key)
	{
		tab.Selected = key;
		// The picture is redrawn at once with the new selection, without a new reading.
		tab.Draw(before => before with { Selected = key });
	}

	/// <summary>The same reference under the one name the topology row menu uses.</summary>
	private static TopologyResourceView AsTopology(TimelineResourceView resource) =>
		new() { Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name };

	private void OpenTheManifestOf(TimelineResourceView resource) => OpenTheManifestOf(AsTopology(resource));

	private void OpenTheMetricsOf(TimelineResourceView resource) => OpenTheMetricsOf(AsTopology(resource));

	private void OpenTheLogOf(TimelineResourceView resource) => OpenTheLogOf(AsTopology(resource));

	private void OpenTheTopologyOf(TimelineResourceView resource) => OpenTopology(AsTopology(resource));

	/// <summary>No timer runs without something shown, and no result of the old cluster is left to draw.</summary>
	private static void StopWatching(TimelineTab tab)
	{
		LetGo(tab.Reading);
		tab.Reading = null;
		// Clearing the context stops every reading and poll, since each one returns when there is
		// no context.
		tab.ReadContext = null;
		// With ReadAt cleared the tab is not due in ReadTheTimelineDue until a new reading sets
		// it.
		tab.ReadAt = null;
	}
}

public sealed partial class ClusterScreen
{
	/// <summary>The fixed leaf the Resources tree links out to.</summary>
	private TreeItem TopologyLeaf => new() { Key = TheTopology, Label = Text["Cluster_Topology"], Icon = "toolwindow/hierarchy" };

	/// <summary>
	/// The row action opening the Topology of the kind it belongs to. A row of a kind
	/// outside the computed graphs (a Pod, a Node, a Job, a custom resource) has no
	/// Topology, so it offers the command disabled rather than one that cannot act.
	/// </summary>
	private EventCallback<ResourceSummaryView> TopologyOf(ResourceTab tab)
	{
		// Only kinds that ClusterTopology lists get a graph.
		if (tab.Kind.IsCustom || !ClusterTopology.Kinds.Contains(tab.Kind.ManifestKind))
		{
			return default;
		}

		return EventCallback.Factory.Create<ResourceSummaryView>(this, row =>
			OpenTopology(new TopologyResourceView { Kind = tab.Kind.ManifestKind, Namespace = row.Namespace, Name = row.Name }));
	}

	/// <summary>The tab label: named by its focus, or by the name space when there is none.</summary>
	private string LabelOf(TopologyTab tab) =>
		Text["Cluster_TopologyOf", tab.Focus?.Name ?? Session.Namespace ?? Text["Cluster_AllNamespaces"]];

	private void OpenTopology()
	{
		// One tab per thing drawn: a second request for it selects the first rather than
		// drawing it twice over.
		if (Tabs.OfType<TopologyTab>().FirstOrDefault(tab => tab.Focus is null) is { } opened)
		{
			SelectTab(opened);

			return;
		}

		var tab = new TopologyTab { Kind = TheKindOfTheNodes, Names = this };

		_editor.Open(tab);
		Watch(tab);
	}

	private void OpenTopology(TopologyResourceView focus)
	{
		var opened = new TopologyTab { Kind = KindOfTopology(focus), Focus = focus, Names = this };

		if (Tabs.OfType<TopologyTab>().FirstOrDefault(tab => tab.Key == opened.Key) is { } tab)
		{
			SelectTab(tab);

			return;
		}

		_editor.Open(opened);
		Watch(opened);
	}

	private void OpenTheTopologyOf(FindingView finding) =>
		OpenTopology(new TopologyResourceView { Kind = finding.Kind, Namespace = finding.Namespace, Name = finding.Name });

	/// <summary>The Topology node and its tab; an empty tab is harmless when Dashboard has navigated here before a connection exists.</summary>
	private void RevealTopology()
	{
		this.Show("resources");
		OpenTopology();
		_treeSelected = TheTopology;
	}

	/// <summary>The focus decoded from its kind and reference.</summary>
	private TopologyTab Reopen(TopologySessionTab kept)
	{
		TopologyResourceView? focus = kept.Focus switch
		{
			ZenvoMex.Domain.Topology.TopologyResource resource => new TopologyResourceView { Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name },
			_ => null
		};

		var tab = new TopologyTab
		{
			Kind = focus is null ? TheKindOfTheNodes : KindOfTopology(focus),
			Focus = focus,
			Names = this,
			Options = ViewOf(kept.Options),
			Direction = kept.TopToBottom ? GraphDirection.TopToBottom : GraphDirection.LeftToRight
		};

		Watch(tab);

		return tab;
	}

	/// <summary>What is owed at the next save, when the tab still belongs to this cluster.</summary>
	private static TelnerixTab KeptOf(TopologyTab tab)
	{
		TopologyResourceView? focus = tab.Focus;

		ZenvoMex.Domain.Topology.TopologyResource? resource = focus is null
			? null
			: ZenvoMex.Domain.Topology.TopologyResource.Of(focus.Kind, focus.Namespace, focus.Name);

		return TelnerixTab.OfTopology(resource, new ZenvoMex.Domain.Topology.TopologyOptions
		{
			GroupPods = tab.Options.GroupPods,
			ShowReplicaSets = tab.Options.ShowReplicaSets,
			ShowConfiguration = tab.Options.ShowConfiguration,
			ShowNodes = tab.Options.ShowNodes,
			ShowServiceAccounts = tab.Options.ShowServiceAccounts,
			ShowNetworkPolicies = tab.Options.ShowNetworkPolicies
		}, tab.Direction == GraphDirection.TopToBottom);
	}

	private static TopologyOptions ViewOf(ZenvoMex.Domain.Topology.TopologyOptions kept) => new()
	{
		GroupPods = kept.GroupPods,
		ShowReplicaSets = kept.ShowReplicaSets,
		ShowConfiguration = kept.ShowConfiguration,
		ShowNodes = kept.ShowNodes,
		ShowServiceAccounts = kept.ShowServiceAccounts,
		ShowNetworkPolicies = kept.ShowNetworkPolicies
	};

	/// <summary>The catalogue entry of the resource's own kind, or a built-in one when the catalogue did not list it.</summary>
	private ResourceKindView KindOfTopology(TopologyResourceView resource) =>
		_kinds.FirstOrDefault(kind => !kind.IsCustom && kind.ManifestKind == resource.Kind)
		?? KindOf(new ResourceIdentity { ApiVersion = "v1", Kind = resource.Kind, Namespace = resource.Namespace, Name = resource.Name });

	/// <summary>The namespace the draw is read over: the focus's own, or the chosen one when there is no focus.</summary>
	private string? SpaceOf(TopologyTab tab) => tab.Focus is { } focus ? focus.Namespace : Session.Namespace;
}
