/*
 * Sends manifest edits from the screen's tabs to the cluster through the dispatcher, reports
 * outcomes as notices, follows pod failures of the session's context and namespace, and runs
 * resource deletion. Each apply path sets the tab's Applying flag and redraws before awaiting,
 * clears the flag in a finally block, and hands a returned result to Applied. The pod failure
 * watch is keyed by context and namespace and restarted only when either changes, while Tell
 * throttles its notices per pod and folds bursts into one counted notice. Deletion is asked for by
 * setting _deleting and then sent as one delete or a batch.
 */
namespace ZenvoMex.Ui.Screens.Cluster;

using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

public sealed partial class ClusterScreen
{
	/// <summary>
	/// Applies a multi-document YAML; if the dispatch throws, the finally block still clears
	/// Applying and the exception propagates, so the lines after it run only with a returned
	/// result.
	/// </summary>
	private async Task ApplyTheDocumentsAsync(ManifestTab tab, string context, string yaml)
	{
		tab.Applying = true;
		Draw(tab);
		this.Draw(Regions.Overlays);

		ManifestDocumentsApplication result;

		try
		{
			result = await Dispatcher.SendAsync(new ApplyManifestDocuments
			{
				Context = context,
				Namespace = Session.Namespace,
				Yaml = yaml,
			});
		}
		finally
		{
			tab.Applying = false;
		}

		tab.ApplyRefusal = result.Refusal;
		KeepTheDocumentsRefused(tab, result.Documents);

		// A refusal of the whole apply, or any single refused document, leaves the tab open so it
		// can be seen; only a clean apply notifies with the document count and closes the tab.
		if (result.Refusal != null || tab.RefusedDocuments.Count > 0)
			return;

		Notify(Text["Cluster_Applied_Documents", result.Documents.Count]);
		await CloseTabNow(tab);
	}

	private async Task ApplyTheComparisonAsync(Comparing comparing)
	{
		// A rightsizing comparison takes its own path and skips everything below.
		if (comparing.Rightsizing is { } rightsizing)
		{
			await ApplyTheRecommendationAsync(comparing, rightsizing);

			return;
		}

		if (Session.Connection is not { } connection
			|| comparing.Tab is not { } tab
			|| tab.Applying)
			return;

		// Forcing adopts exactly what the comparison built; overwriting asks about it again.
		tab.Overwriting = false;
		// An existing resource with taken fields is force-applied, an existing one without them is
		// applied against its read version, and with no resource a new one is created in the
		// comparison's namespace.
		await SendAsync(tab, comparing.Yaml, () => comparing.Resource != null
			? comparing.Taken.Count > 0
				? Dispatcher.SendAsync(new ForceApplyResourceManifest
				{
					Context = connection.Context,
					Resource = comparing.Resource,
					Yaml = comparing.Yaml,
					Version = comparing.Version,
				})
				: Dispatcher.SendAsync(new ApplyResourceManifest
				{
					Context = connection.Context,
					Resource = comparing.Resource,
					Yaml = comparing.Yaml,
					Version = comparing.Version,
				})
			: Dispatcher.SendAsync(new CreateResourceFromManifest
			{
				Context = connection.Context,
				Namespace = comparing.Namespace,
				Yaml = comparing.Yaml,
			}));

		// The comparison is dropped only if it is still the current one, so one opened during the
		// await stays.
		if (ReferenceEquals(_comparing, comparing))
			_comparing = null;
	}

	/// <summary>
	/// Dismisses the comparison without sending anything.
	/// </summary>
	private void KeepTheManifest() => _comparing = null;

	private async Task OverwriteAsync(ManifestTab tab)
	{
		ClusterConnection? connection = Session.Connection;
		// Nothing is sent without a connection, a known resource, an edit, encodable text, or
		// while an apply is already running.
		if (connection == null
			|| tab.Identity is not { } resource
			|| tab.Edited is not { } yaml
			|| tab.Unencodable != null
			|| tab.Applying)
			return;

		// Overwriting keeps this read as the one replaced, so a change made in between is asked
		// about instead of taken as already seen.
		tab.Overwriting = true;
		await SendAsync(tab, yaml, () => Dispatcher.SendAsync(new OverwriteResourceManifest
		{
			Context = connection.Context,
			Resource = resource,
			Yaml = yaml,
		}));
	}

	private async Task ForceAsync(ManifestTab tab)
	{
		ClusterConnection? connection = Session.Connection;
		if (connection == null
			|| tab.Identity is not { } resource
			|| tab.Edited is not { } yaml
			|| tab.Unencodable != null
			|| tab.Applying)
			return;

		// After an overwrite was asked, forcing repeats that overwrite with Force set; otherwise
		// it force-applies against the version the tab read.
		await SendAsync(tab, yaml, () => tab.Overwriting
			? Dispatcher.SendAsync(new OverwriteResourceManifest
			{
				Context = connection.Context,
				Resource = resource,
				Yaml = yaml,
				Force = true,
			})
			: Dispatcher.SendAsync(new ForceApplyResourceManifest
			{
				Context = connection.Context,
				Resource = resource,
				Yaml = yaml,
				Version = tab.Version,
			}));
	}

	/// <summary>
	/// Shared by the comparison, overwrite and force paths; the tab and overlays are drawn before
	/// the await so the busy state shows, and Applied runs only on a returned result.
	/// </summary>
	private async Task SendAsync(
		ManifestTab tab,
		string yaml,
		Func<Task<ResourceApplication>> send)
	{
		tab.Applying = true;
		Draw(tab);
		this.Draw(Regions.Overlays);

		try
		{
			Applied(tab, yaml, await send());
		}
		finally
		{
			tab.Applying = false;
		}
	}

	private void Applied(ManifestTab tab, string yaml, ResourceApplication applied)
	{
		// A refusal is stored and nothing else changes, so the edit stays for another try.
		if (applied.Refusal is { } refusal)
		{
			tab.ApplyRefusal = refusal;

			return;
		}

		ResourceIdentity resource = applied.Identity;

		// A created tab takes its kind, namespace and name from the identity the cluster returned,
		// and records the context it now reads from; the tree selection follows if this tab is
		// selected.
		if (tab.IsNew)
		{
			tab.Kind = KindOf(resource);
			tab.Namespace = resource.Namespace;
			tab.Name = resource.Name;
			tab.IsNew = false;
			tab.ReadContext = Session.Connection?.Context;

			if (ReferenceEquals(Selected, tab))
				_treeSelected = tab.Kind.Name;

			KeepTheSession();
		}

		tab.ApplyRefusal = null;
		KeepTheDocumentsRefused(tab, []);
		tab.Refusal = null;
		tab.Yaml = applied.Yaml;

		// The edit is dropped only if it is still exactly the text that was sent; typing done
		// during the await is kept.
		if (string.Equals(tab.Edited, yaml, StringComparison.Ordinal))
			tab.Edited = null;

		KeepTheSession();
		FollowTheResource(tab, applied.Yaml, applied.Version);
		Notify(Text["Cluster_Applied", resource.Kind, resource.Name]);
	}

	/// <summary>
	/// Wraps a synchronous action so it runs through the asynchronous overload.
	/// </summary>
	private async Task FocusedAsync(Action action)
		=> await FocusedAsync(() =>
		{
			action();

			return Task.CompletedTask;
		});

	private async Task FocusedAsync(Func<Task> action)
	{
		// The focused tab's editor, when it has one in _manifests, gets focus back before the
		// action runs.
		if (_manifests.TryGetValue(_editor.Focused.Id, out ManifestEditor? editor))
			await editor.FocusAsync();

		await action();
	}

	/// <summary>
	/// Discards the edit and any apply refusal, keeps the session, then reads the resource again.
	/// </summary>
	private void Reload(ManifestTab tab)
	{
		tab.DropTheEdit();
		tab.ApplyRefusal = null;
		KeepTheSession();
		Read(tab);
	}

	/// <summary>
	/// Message carries the localization key through Name, while Title carries the translated text;
	/// the key is empty.
	/// </summary>
	private void Notify(LocalizedString title)
		=> Notifications.Show(new NotificationItem
		{
			Key = string.Empty,
			Message = title.Name,
			Kind = NotificationKind.Success,
			Title = title,
		});

	private void NotifyError(LocalizedString title, string? detail = null)
		=> Notifications.Show(new NotificationItem
		{
			Key = string.Empty,
			Message = title.Name,
			Kind = NotificationKind.Error,
			Title = title,
			Text = detail,
		});

	private void FollowTheFailures()
	{
		ClusterConnection? connection = Session.Connection;

		if (connection == null)
		{
			StopFollowingTheFailures();

			return;
		}

		(string Context, string Namespace) of = (connection.Context, Session.Namespace);

		// A live watch for the same context and namespace is kept as it is.
		if (_failuresWatch != null && _failuresOf == of)
			return;

		StopFollowingTheFailures();
		_failuresOf = of;
		_failuresWatch = WhileHere();
		// Started without awaiting; the loop ends with the token's cancellation or a failure.
		FollowTheFailuresAsync(new WatchPodFailures
		{
			Context = connection.Context,
			Namespace = Session.Namespace,
		}, _failuresWatch.Token);
	}

	private async Task FollowTheFailuresAsync(WatchPodFailures query, CancellationToken watch)
	{
		try
		{
			// Each failure is handed to Hear on the component's context through InvokeAsync,
			// together with the token of the watch that heard it.
			await foreach (PodFailureView failure in Dispatcher.Stream(query, watch).WithCancellation(watch))
				await InvokeAsync(() => Hear(new HeardFailure(watch, failure)));
		}
		catch (OperationCanceledException) when (watch.IsCancellationRequested)
		{
			// The watch ends with the cluster or with closing the window.
		}
		catch (Exception failure)
		{
			// Cancellation is swallowed only when this watch's token asked for it; any other
			// exception is passed to DispatchExceptionAsync.
			await DispatchExceptionAsync(failure);
		}
	}

	private void StopFollowingTheFailures()
	{
		// Releases the watch, then clears its key, the heard failures, the per-pod times, the
		// burst records and the gathered notice, so a new watch starts with none of them.
		if (_failuresWatch is { } watch)
			LetGoAsync(watch);

		_failuresWatch = null;
		_failuresOf = null;
		_failuresHeard.Set([]);
		_podsTold.Clear();
		_failuresTold.Clear();
		_failuresTogether = null;
	}

	private void CloseTheNoticesOfThePods()
	{
		// The matches are copied to a list first, so the loop does not enumerate Items while Close
		// works on it.
		foreach (NotificationItem notice in Notifications.Items.Where(IsOfThePods).ToList())
			Notifications.Close(notice.Key);
	}

	/// <summary>
	/// Matches notices of single pods and of gathered bursts by their key prefixes.
	/// </summary>
	private static bool IsOfThePods(NotificationItem notice)
		=> notice.Key.StartsWith(PodFailureKey, StringComparison.Ordinal)
			|| notice.Key.StartsWith(PodFailuresKey, StringComparison.Ordinal);

	private bool Tell(PodFailureView failure)
	{
		// While the pods view is selected and shows all namespaces or the failure's namespace,
		// nothing is told and false is returned.
		if (Selected is ResourceTab { Kind.Name: ThePods }
			&& (Session.Namespace == null
				|| string.Equals(Session.Namespace, failure.Namespace, StringComparison.Ordinal)))
			return false;

		DateTimeOffset now = Time.GetUtcNow();
		string of = LogTab.KeyOf(failure.Namespace, failure.Pod);
		string key = PodFailureKey + of;

		// The same pod failing over and over on-screen is one line that stays, not a fresh
		// notice every few moments.
		if (_podsTold.TryGetValue(of, out DateTimeOffset told) && now - told < PodFailureQuiet)
			return Replace(key, NoticeOf(key, failure));

		_podsTold[of] = now;

		// Each failure inside PodFailureBurst of the last one adds to the gathered count and moves
		// its time to now, so a steady stream keeps one notice growing.
		if (_failuresTogether is var (gathered, count, until) && now - until < PodFailureBurst)
		{
			_failuresTogether = (gathered, count + 1, now);
			Replace(gathered, NoticeOf(gathered, count + 1));

			return true;
		}

		// One pod failing is told by record; a crashing rollout is one notice telling how
		// many, not a stack of them covering the screen.
		_failuresTold.RemoveAll(each => now - each.At >= PodFailureBurst);
		_failuresTold.Add((now, key));

		// The RemoveAll above keeps only failures inside the burst window; for example, three
		// different pods failing close together show three notices, and a fourth closes them and
		// shows one notice counting 4.
		if (_failuresTold.Count <= 3)
		{
			Notifications.Show(NoticeOf(key, failure));

			return true;
		}

		foreach ((_, string earlier) in _failuresTold)
			Notifications.Close(earlier);

		// A fresh Guid gives each burst its own key, so it never matches an earlier gathered
		// notice.
		string gathering = $"{PodFailuresKey}{Guid.NewGuid():N}";
		_failuresTogether = (gathering, _failuresTold.Count, now);
		_failuresTold.Clear();
		Notifications.Show(NoticeOf(gathering, _failuresTogether.Value.Count));

		return true;
	}

	private bool Replace(string key, NotificationItem notice)
	{
		// The notice is shown again under its key only while one with that key is still listed.
		if (!Notifications.Items.Any(each => each.Key == key))
			return false;

		Notifications.Show(notice);

		return true;
	}

	private NotificationItem NoticeOf(string key, PodFailureView failure)
	{
		LocalizedString title = Text["Cluster_PodFailed", failure.Pod];

		return new NotificationItem
		{
			Key = key,
			Message = title.Name,
			Kind = NotificationKind.Error,
			Title = title,
			Text = failure.Reason,
			Action = new NotificationAction
			{
				Label = Text["Cluster_PodFailed_Logs"],
				OnClick = EventCallback.Factory.Create(this, () =>
				{
					Notifications.Close(key);
					// Clicking closes the notice and opens the logs of the failed container,
					// passing whether it ended by restarting.
					OpenLogsOf(failure.Namespace, failure.Pod, failure.Container, EndedByRestarting(failure));
				}),
			},
		};
	}

	private NotificationItem NoticeOf(string key, int count)
	{
		LocalizedString title = Text["Cluster_PodsFailed", count];

		return new NotificationItem
		{
			Key = key,
			Message = title.Name,
			Kind = NotificationKind.Error,
			Title = title,
			Action = new NotificationAction
			{
				Label = Text["Cluster_PodsFailed_Open"],
				OnClick = EventCallback.Factory.Create(this, () =>
				{
					Notifications.Close(key);
					// Clicking closes the counted notice and reveals the pods kind.
					RevealKind(ThePods);
				}),
			},
		};
	}

	/// <summary>
	/// Setting _deleting with the chosen rows is what asks for confirmation.
	/// </summary>
	private void AskToDelete(ResourceTab from, IReadOnlyList<ResourceSummaryView> rows) => _deleting = Deleting.Of(
			from.Kind,
			[.. rows.Select(row => new NamedResource { Namespace = row.Namespace, Name = row.Name })]);

	private Task AskToDeleteAsync(ManifestTab tab)
	{
		// A modified tab goes through the discard question first, and delete is passed on to run
		// after it.
		IReadOnlyList<ManifestTab> discarded = tab.Modified ? [tab] : [];

		return AskBeforeDiscardingAsync(discarded, delete);

		Task delete()
		{
			_deleting = Deleting.Of(
				tab.Kind,
				[new NamedResource { Namespace = tab.Namespace, Name = tab.Name }]);

			return Task.CompletedTask;
		}
	}

	private LocalizedString DeleteTextOf(Deleting deleting)
	{
		string[] spaces = [.. deleting.Resources
			.Select(resource => resource.Namespace)
			.Distinct(StringComparer.Ordinal)];
		bool many = deleting.Resources.Count > 1;

		// For example, pods in two namespaces give the many-namespaces text, three pods in one
		// namespace give the many-in-namespace text with its name, and a non-namespaced kind that
		// is not named Namespaces gives the in-cluster text.
		return deleting.Kind switch
		{
			{ IsNamespaced: true } when spaces.Length > 1
				=> Text["Cluster_Delete_Text_Many_InNamespaces"],
			{ IsNamespaced: true } when spaces is [{ } space]
				=> many
					? Text["Cluster_Delete_Text_Many_InNamespace", space]
					: Text["Cluster_Delete_Text_InNamespace", space],
			{ Name: "Namespaces" }
				=> many
					? Text["Cluster_Delete_Text_Many_Namespaces"]
					: Text["Cluster_Delete_Text_Namespace"],
			_ => Text["Cluster_Delete_Text_InCluster"],
		};
	}

	private void KeepTheResource()
	{
		// A deletion whose Done is already set is left in place.
		if (_deleting is { Done: null })
			_deleting = null;
	}

	/// <summary>
	/// Exactly one resource goes to the single delete; any other count, zero included, goes to the
	/// batch.
	/// </summary>
	private Task DeleteAsync(Deleting deleting, DeletionChoice choice)
		=> deleting.Resources.Count == 1
			? DeleteOneAsync(deleting, choice)
			: DeleteSeveralAsync(deleting, choice);

	private async Task DeleteSeveralAsync(Deleting deleting, DeletionChoice choice)
	{
		if (deleting.Done != null)
			return;

		ClusterConnection? connection = Session.Connection;
		if (connection == null)
		{
			_deleting = null;

			return;
		}

		// Progress is reset and the overlays drawn so the dialog shows progress, which
		// DeletionProgress reports into while the batch runs.
		deleting.Progress.Set(0);
		this.Draw(Regions.Overlays);

		ResourceDeletions result = await Dispatcher.SendAsync(new DeleteResources
		{
			Context = connection.Context,
			Kind = deleting.Kind.Name,
			Resources = deleting.Resources,
			Propagation = choice.Propagation,
			GracePeriodSeconds = choice.GracePeriodSeconds,
			Progress = new DeletionProgress(deleting),
		});

		if (ReferenceEquals(_deleting, deleting))
			_deleting = null;

		// For example, 5 outcomes with 2 refused report 3 of 5 deleted, with one line per refusal
		// naming the resource and its message.
		ResourceDeletionOutcome[] refused = [.. result.Outcomes.Where(outcome => outcome.Deletion.Refusal != null)];
		int count = result.Outcomes.Count;

		if (refused.Length == 0)
			Notify(Text["Cluster_DeletedMany", count]);
		else
			NotifyError(
				Text["Cluster_DeletedSome", count - refused.Length, count],
				string.Join('\n', refused.Select(outcome => Text["Cluster_Delete_Refusal", outcome.Resource.Name, outcome.Deletion.Refusal!.Message].Value)));

		// Only the manifests of resources actually deleted are forgotten.
		foreach (ResourceDeletionOutcome deleted in result.Outcomes.Where(outcome => outcome.Deletion.Refusal == null))
			await ForgetTheManifestAsync(deleting.Kind, deleted.Resource.Namespace, deleted.Resource.Name);
	}

	private async Task DeleteOneAsync(Deleting deleting, DeletionChoice choice)
	{
		// The dialog is closed before anything is checked, so a missing connection simply ends the
		// request.
		_deleting = null;

		ClusterConnection? connection = Session.Connection;
		if (connection == null)
			return;

		(ResourceKindView kind, string space, string name) = (
			deleting.Kind,
			deleting.Resources[0].Namespace,
			deleting.Resources[0].Name);

		ResourceDeleteRefusal? refused = (await Dispatcher.SendAsync(new DeleteResource
		{
			Context = connection.Context,
			Kind = kind.Name,
			Namespace = space,
			Name = name,
			Propagation = choice.Propagation,
			GracePeriodSeconds = choice.GracePeriodSeconds,
		})).Refusal;

		if (refused != null)
		{
			NotifyError(Text["Cluster_Delete_Failed", kind.ManifestKind, name], refused.Message);

			return;
		}

		Notify(Text["Cluster_Deleted", kind.ManifestKind, name]);
		await ForgetTheManifestAsync(kind, space, name);
	}
}
