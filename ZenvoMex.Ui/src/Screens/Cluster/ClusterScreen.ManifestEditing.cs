/*
 * Handles the manifest side of the cluster screen: editing a tab, creating a new resource from a
 * kind's template or from a file, applying it, showing refusals, and writing changes off. Typing
 * goes through Edit, which takes the tab's Modified and Applicable state before the change and
 * hands it to Typed, so only the regions whose state flipped are drawn again. The list of kinds
 * lives in _choosingKind, _kindCells and two focus flags; CloseTheKinds sets the flags and
 * GiveTheFocusBackFromTheKindsAsync clears them and acts on them. Refusals become banners and
 * editor marks, and a pending discard is held in _discarding until the changes are kept or
 * dropped.
 */
using System.Text;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Application.Files;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace ZenvoMex.Ui.Screens.Cluster;

public sealed partial class ClusterScreen : IClusterTabNames
{
    #region Navigation and editing

    private void Edit(ManifestTab tab, string text)
    {
        // Taken before the text changes, so that Typed can tell which of the two flipped.
        var was = (tab.Modified, tab.Applicable);
        tab.Edited = text;
        // Clears any selection the tab was opened with, such as the name span a template sets.
        tab.Selection = null;
        if (tab.IsNew)
        {
            // The count runs in the background and is not awaited; CountAsync drops its answer if
            // the text has moved on by then.
            _ = CountAsync(tab, text);
        }
        KeepTheSession();
        // The panel is drawn again with each tell, so the editor validates what was typed.
        Typed(tab, was, panel: true);
    }

    /// <summary>
    /// Redraws the tab strip only when Modified flipped. For example, the first keystroke in an
    /// untouched tab turns Modified from false to true and redraws the tabs; later keystrokes leave
    /// it true and give Regions.None. The panel is drawn when asked or when Applicable flipped.
    /// </summary>
    private void Typed(ManifestTab tab, (bool Modified, bool Applicable) was, bool panel = false)
    {
        Only(tab.Modified != was.Modified ? Regions.Tabs : Regions.None);
        if (panel || tab.Applicable != was.Applicable)
        {
            Draw(tab);
        }
    }

    /// <summary>
    /// Counts the documents of the YAML and keeps the count only if it still belongs to what the
    /// tab shows.
    /// </summary>
    private async Task CountAsync(ManifestTab tab, string text)
    {
        var documents = await Dispatcher.QueryAsync(new CountManifestDocuments { Yaml = text });
        // A null answer, a stale answer or an unchanged count ends here. If "a\n---\nb" is counted
        // as 2 but the text has been typed on since, Shown no longer equals it (ordinal
        // comparison) and the 2 is thrown away. The same count skips a needless redraw.
        if (documents is not { } counted
            || !string.Equals(tab.Shown, text, StringComparison.Ordinal)
            || tab.Documents == counted)
        {
            return;
        }
        tab.Documents = counted;
        // The await may resume off the renderer, so the draw goes through InvokeAsync.
        await InvokeAsync(() => Draw(tab));
    }

    private void EditUnencodable(ManifestTab tab, string text)
    {
        var was = (tab.Modified, tab.Applicable);
        // The panel is drawn only when the tab gains or loses its unencodable text: null to "x"
        // gives true, "x" to "y" gives false.
        var panel = (tab.Unencodable != null) != (text != null);
        tab.Unencodable = text;
        KeepTheSession();
        Typed(tab, was, panel);
    }

    private async Task ListenAsync()
    {
        // Imports the screen's script module and hands it a reference to this component, so the
        // script can call back on the keys in Keyboard.ForScripts.
        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
        // The screen can be disposed while the import is awaited. The module is then let go at
        // once and no listener is set up.
        if (_disposed)
        {
            await module.DisposeAsync();
            return;
        }
        _module = module;
        _self = DotNetObjectReference.Create(this);
        await _module.InvokeVoidAsync("listen", _self, Keyboard.ForScripts);
    }

    /// <summary>
    /// Gives the focus back once the list of kinds has closed: to the element it was taken from when
    /// the shortcut opened the list, and to the new resource button otherwise.
    /// </summary>
    private async Task GiveTheFocusBackFromTheKindsAsync()
    {
        if (_restoreTheFocusAfterRender)
        {
            // Each flag is cleared before its await, so a render that lands during the await does
            // not move the focus a second time.
            _restoreTheFocusAfterRender = false;
            if (_module != null)
            {
                await _module.InvokeVoidAsync("restore");
            }
        }
        if (_focusTheNewResourceAfterRender)
        {
            _focusTheNewResourceAfterRender = false;
            if (_newResource != null)
            {
                await _newResource.FocusAsync();
            }
        }
    }

    #endregion

    #region The new resource

    /// <summary>
    /// Asks the application for the kinds to show under the current filter, and shows them once the
    /// answer is in. The list asks at once when it opens; while the search is typed, it waits out a
    /// quiet spell first.
    /// </summary>
    private void AskForTheKinds(bool atOnce)
    {
        // The asker is made once, on first use, and kept. Its answers go to TakeTheKinds and its
        // failures to DispatchExceptionAsync.
        _kindsAsk ??= new(Time, OptionSearch.Interval, InvokeAsync, choices =>
        {
            TakeTheKinds(choices);
            return Task.CompletedTask;
        }, DispatchExceptionAsync);
        // The query holds the filter as it stands now; later typing makes a new query rather than
        // changing this one.
        var query = new ListKindChoices { Kinds = _kinds, Search = _kindSearch, First = _kindFirst };
        if (atOnce)
        {
            _kindsAsk.NowAsync(token => Dispatcher.QueryAsync(query, token));
        }
        else
        {
            _kindsAsk.Ask(token => Dispatcher.QueryAsync(query, token));
        }
    }

    private void StopAskingForTheKinds() => _kindsAsk?.Stop();

    /// <summary>
    /// Shows the finished list under the search, starting from the current kind group and followed by
    /// the rest in the order the kinds put their groups.
    /// </summary>
    private void TakeTheKinds(KindChoices choices)
    {
        // An answer that arrives after the list closed is dropped, so a closed list is not filled
        // again.
        if (!_choosingKind)
        {
            return;
        }
        // The search cell always comes first, so it stays in place while the answers change
        // beneath it.
        var cells = new List<PopupCell> { TheSearchOfTheKinds() };
        // The kind the answer puts first goes on top, ahead of every group.
        if (choices.First is { } first)
        {
            cells.Add(KindLineOf(first));
        }
        foreach (var group in choices.Groups)
        {
            cells.Add(new PopupSeparator { Text = CategoryLabel(group.Category) });
            foreach (var kind in group.Kinds)
            {
                cells.Add(KindLineOf(kind));
            }
        }
        _kindCells = cells;
        Draw(Regions.Overlays);
    }

    private PopupSearch TheSearchOfTheKinds() => new() { Placeholder = Text["Cluster_NewResource_Search"] };

    private static PopupLine KindLineOf(ResourceKindView kind) => new()
    {
        Key = kind.Name,
        Label = kind.ManifestKind,
        Hint = kind.IsCustom ? kind.Group : null,
    };

    private void OpenTheKinds()
    {
        // The list starts from the kind selected in the tree, with an empty search.
        _kindFirst = _treeSelected;
        _kindSearch = string.Empty;
        // The cells are reset only when the list was closed. Opening it again while it is open
        // keeps the current cells until the new answer replaces them.
        if (!_choosingKind)
        {
            _kindCells = [TheSearchOfTheKinds()];
        }
        _choosingKind = true;
        AskForTheKinds(true);
    }

    private void SearchTheKinds(string search)
    {
        // Only the overlays are drawn while the search is typed.
        Only(Regions.Overlays);
        _kindSearch = search;
        AskForTheKinds(false);
    }

    private void OpenTheKindsByTheButton()
    {
        // The shortcut flag is cleared only when the list was closed. If the shortcut opened it,
        // the focus still goes back where the shortcut took it.
        if (!_choosingKind)
        {
            _kindsByTheShortcut = false;
        }
        OpenTheKinds();
    }

    private void CloseTheKinds()
    {
        if (!_choosingKind)
        {
            return;
        }
        _choosingKind = false;
        StopAskingForTheKinds();
        // Exactly one of the two flags is set, according to what opened the list.
        _restoreTheFocusAfterRender = _kindsByTheShortcut;
        _focusTheNewResourceAfterRender = !_kindsByTheShortcut;
    }

    private async Task NewResourceAsync(string name)
    {
        // The list is closed before the template is fetched. A name that is not among the known
        // kinds leaves kind null, no template is asked for, and nothing opens.
        _choosingKind = false;
        var kind = _known.Named.GetValueOrDefault(name);
        ManifestTemplate? template = null;
        if (kind != null)
        {
            template = await Dispatcher.QueryAsync(new GetResourceTemplate
            {
                Context = Session.Connection?.Context,
                Kind = name,
                Namespace = Session.Namespace,
            });
        }
        if (template == null)
        {
            return;
        }
        // A new tab has no name or namespace of its own yet. The selection covers the name in the
        // template: a NameStart of 17 and a NameLength of 6 select 17 to 23.
        var tab = new ManifestTab
        {
            Kind = kind!,
            Namespace = null,
            Name = string.Empty,
            IsNew = true,
            Yaml = template.Yaml,
            Selection = new() { From = template.NameStart, To = template.NameStart + template.NameLength },
            Names = this,
        };
        _editor.Open(tab);
    }

    #endregion

    #region Opening a file

    /// <summary>
    /// A new tab that was read from a file rather than made from a template.
    /// </summary>
    private static bool IsAFileNotCreated(ClusterTab tab) => tab is ManifestTab { IsNew: true, File: not null };

    private async Task OpenFileAsync()
    {
        // Opening needs a connection, at least one known kind, and a session not barred by the
        // demo.
        if (Session.Connection == null || _kinds.Count == 0 || UnavailableInTheDemo != null)
        {
            return;
        }
        var path = await Dispatcher.QueryAsync(new PickFileToOpen([
            new(Text["Cluster_OpenFile_Kind"], new[] { ".yaml", ".yml", ".json" })]), CancellationToken.None);
        // Checked again because the connection or the kinds can change while the picker is open.
        if (path == null || Session.Connection == null || _kinds.Count == 0)
        {
            return;
        }
        var reading = await Dispatcher.QueryAsync(new ReadManifestFile { Path = path });
        if (reading.Text is not { } text)
        {
            // TooLarge and NotFound have their own texts; any other refusal is reported as
            // unreadable.
            NotifyError(reading.Refusal switch
            {
                ManifestFileRefusal.TooLarge => Text["Cluster_OpenFile_TooLarge"],
                ManifestFileRefusal.NotFound => Text["Cluster_OpenFile_Unavailable"],
                _ => Text["Cluster_OpenFile_Unreadable"],
            }, reading.Name);
            return;
        }
        var tab = new ManifestTab
        {
            Kind = _kinds.FirstOrDefault(kind => kind.Name == _treeSelected) ?? _kinds[0],
            Namespace = null,
            Name = string.Empty,
            IsNew = true,
            File = reading.Path,
            FileName = reading.Name,
            Yaml = text,
            Names = this,
        };
        _editor.Open(tab);
        // Here the count is awaited, so a file holding several documents is known as such before
        // the first apply.
        await CountAsync(tab, text);
    }

    #endregion

    #region Changes and discarding

    private async Task ApplyAsync(ManifestTab tab)
    {
        // Nothing is sent without a connection or shown YAML, while the tab is not applicable,
        // while some text cannot be encoded, or while an apply is already running.
        if (Session.Connection is not { } connection
            || tab.Shown is not { } yaml
            || !tab.Applicable || tab.Unencodable != null || tab.Applying)
        {
            return;
        }
        // Only a new tab holding more than one document goes down the path for several documents.
        // An existing resource is always sent as one manifest.
        if (tab.IsNew && tab.Documents > 1)
        {
            await ApplyTheDocumentsAsync(tab, connection.Context, yaml);
            return;
        }
        tab.Overwriting = false;
        // A tab that has an identity and is not marked deleted applies against its version; any
        // other is created in its own namespace, or the session's when it has none.
        await SendAsync(tab, yaml, () => tab.Identity is { } identity && !tab.Deleted
            ? Dispatcher.SendAsync(new ApplyResourceManifest
            {
                Context = connection.Context,
                Resource = identity,
                Yaml = yaml,
                Version = tab.Version,
            })
            : Dispatcher.SendAsync(new CreateResourceFromManifest
            {
                Context = connection.Context,
                Namespace = tab.Namespace ?? Session.Namespace,
                Yaml = yaml,
            }));
    }
    #endregion
    #region Refusals

    /// <summary>
    /// The banner over a manifest whose reading was refused: the resource is gone, the reading is
    /// forbidden, or it failed and can be tried again.
    /// </summary>
    private RenderFragment? NoticeOfTheReading(ManifestTab tab) => tab.Refusal switch
    {
        null => null,
        { Kind: ResourceManifestRefusalKind.NotFound } => InlineBanner(BannerKind.Warning, Text["Cluster_Manifest_Gone"], null, [], null),
        { Kind: ResourceManifestRefusalKind.Forbidden } => InlineBanner(BannerKind.Warning, tab.Namespace is { } inNamespace
            ? Text["Cluster_Manifest_Forbidden_InNamespace", KindLabel(tab.Kind.Name), inNamespace]
            : Text["Cluster_Manifest_Forbidden_InCluster", KindLabel(tab.Kind.Name)], null, [], null),
        var refusal => InlineBanner(BannerKind.Error, Text["Cluster_Manifest_Failed", tab.Name], refusal.Message,
            [BannerLink(Text["Cluster_Retry"], EventCallback.Factory.Create(this, () => Read(tab)))], null),
    };

    /// <summary>
    /// The banner over a manifest whose apply was refused; a conflict offers to force or reload, a
    /// change on the cluster offers to reload or overwrite.
    /// </summary>
    private RenderFragment NoticeOf(ManifestTab tab, ResourceApplyRefusal refused)
    {
        if (refused.Kind == ResourceApplyRefusalKind.Conflict)
        {
            return InlineBanner(BannerKind.Warning, Text["Cluster_Apply_Conflict", ConflictsOf(refused.Conflicts)], null, [
                BannerLink(Text["Cluster_Apply_Force"], EventCallback.Factory.Create(this, () => FocusedAsync(() => ForceAsync(tab)))),
                BannerLink(Text["Cluster_Apply_Reload"], EventCallback.Factory.Create(this, () => FocusedAsync(() => Reload(tab)))),
            ], null);
        }
        if (refused.Kind == ResourceApplyRefusalKind.Changed)
        {
            return InlineBanner(BannerKind.Warning, Text["Cluster_Apply_Changed"], null, [
                BannerLink(Text["Cluster_Apply_Reload"], EventCallback.Factory.Create(this, () => FocusedAsync(() => Reload(tab)))),
                BannerLink(Text["Cluster_Apply_Overwrite"], EventCallback.Factory.Create(this, () => FocusedAsync(() => OverwriteAsync(tab)))),
            ], null);
        }
        // Refusals other than a conflict or a change on the cluster get an error banner with no
        // links, worded by Said.
        var (banner, said) = Said(LabelOf(tab), refused);
        return InlineBanner(BannerKind.Error, banner, said, [], null);
    }

    /// <summary>
    /// Keeps every refused document on the tab, with a mark on its line, and the reasons said together.
    /// </summary>
    private void KeepTheDocumentsRefused(ManifestTab tab, IReadOnlyList<ManifestDocumentApplication> applied)
    {
        var kept = new List<ManifestDocumentApplication>();
        var marks = new List<CodeProblem>();
        var description = new StringBuilder();
        foreach (var document in applied)
        {
            // Documents that were applied leave no mark and no reason.
            if (document.Application.Refusal is null)
            {
                continue;
            }
            var said = SaidOf(tab, document);
            kept.Add(document);
            marks.Add(new()
            {
                Severity = CodeProblemSeverity.Error,
                Message = said,
                Line = document.Line,
                Column = 1,
                EndLine = document.Line,
                EndColumn = document.LineLength + 1,
            });
            // The reasons are joined with newlines, with none before the first or after the last.
            if (description.Length > 0)
            {
                description.Append('\n');
            }
            description.Append(said);
        }
        tab.RefusedDocuments = kept;
        // When nothing was refused, the shared NoMarks and a null description are used.
        tab.Marks = marks.Count == 0 ? ManifestTab.NoMarks : marks;
        tab.RefusedSaid = marks.Count == 0 ? null : description.ToString();
    }

    /// <summary>One refused document as the transcript speaks of it: which document and which resource, and the reason, the same reason the kept mark carries.</summary>
    private string SaidOf(ManifestTab tab, ManifestDocumentApplication document)
    {
        // Only called for documents whose application was refused, so the refusal is present.
        var refused = document.Application.Refusal!;
        // For syntax, missing field, malformed name and unknown type, the worded banner is the
        // reason; for other kinds it is the refusal's own message.
        var reason = refused.Kind is ResourceApplyRefusalKind.Syntax or ResourceApplyRefusalKind.MissingField
            or ResourceApplyRefusalKind.MalformedName or ResourceApplyRefusalKind.UnknownType
            ? Said(LabelOf(tab), refused).banner
            : refused.Message;
        // A kind of "ConfigMap" and a name of "app" give "ConfigMap/app". Either one alone is used
        // as it is, and neither gives the unnamed text.
        var named = document.Kind == null && document.Name == null
            ? null
            : document.Kind == null
                ? document.Name
                : document.Name == null
                    ? document.Kind
                    : $"{document.Kind}/{document.Name}";
        return named == null
            ? Text["Cluster_Apply_Document_Unnamed", document.Number, reason]
            : Text["Cluster_Apply_Document", document.Number, named, reason];
    }

    /// <summary>
    /// Each conflicting field is shown with its manager, and the pairs are joined with the
    /// localized separator.
    /// </summary>
    private string ConflictsOf(IReadOnlyList<ResourceFieldConflict> conflicts) => string.Join(
        Text["Cluster_Apply_ConflictSeparator"].Value,
        conflicts.Select(conflict => Text["Cluster_Apply_ConflictField", conflict.Field, conflict.Manager].Value));

    /// <summary>
    /// Gives the banner text and the detail under it for a refusal. Conflicts and changes on the
    /// cluster carry no detail.
    /// </summary>
    private (LocalizedString banner, string? said) Said(string label, ResourceApplyRefusal refused)
    {
        if (refused.Kind == ResourceApplyRefusalKind.Conflict)
        {
            return (Text["Cluster_Apply_Conflict", ConflictsOf(refused.Conflicts)], null);
        }
        if (refused.Kind == ResourceApplyRefusalKind.Changed)
        {
            return (Text["Cluster_Apply_Changed"], null);
        }
        // The refusal's subject is used when it has one, and the tab's label otherwise.
        var subject = refused.Subject ?? label;
        var banner = refused.Kind switch
        {
            ResourceApplyRefusalKind.Syntax => Text["Cluster_Apply_Syntax", refused.Line.GetValueOrDefault(), refused.Column.GetValueOrDefault()],
            ResourceApplyRefusalKind.SeveralDocuments => Text["Cluster_Apply_SeveralDocuments"],
            ResourceApplyRefusalKind.MissingField => Text["Cluster_Apply_MissingField", subject],
            ResourceApplyRefusalKind.MalformedName => Text["Cluster_Apply_MalformedName", subject],
            ResourceApplyRefusalKind.OtherResource => Text["Cluster_Apply_OtherResource", subject, Text["Cluster_NewResource"]],
            ResourceApplyRefusalKind.UnknownType => Text["Cluster_Apply_UnknownType", subject],
            ResourceApplyRefusalKind.AlreadyExists => Text["Cluster_Apply_AlreadyExists", subject],
            ResourceApplyRefusalKind.Invalid => Text["Cluster_Apply_Invalid", subject],
            ResourceApplyRefusalKind.Forbidden => Text["Cluster_Apply_Forbidden", label],
            _ => Text["Cluster_Apply_Failed", label],
        };
        // No detail is shown for kinds whose banner already names the problem. An invalid manifest
        // with causes gives one line per field, and any other kind gives the raw message.
        var said = refused.Kind is ResourceApplyRefusalKind.SeveralDocuments or ResourceApplyRefusalKind.MissingField
            or ResourceApplyRefusalKind.MalformedName or ResourceApplyRefusalKind.OtherResource
            ? null
            : refused.Kind == ResourceApplyRefusalKind.Invalid && refused.Causes.Count > 0
                ? string.Join('\n', refused.Causes.Select(cause => Text["Cluster_Apply_Cause", cause.Field, cause.Message].Value))
                : refused.Message;
        return (banner, said);
    }

    /// <summary>
    /// Every manifest tab that holds a change, in the order the tabs stand.
    /// </summary>
    private IReadOnlyList<ManifestTab> Modified()
    {
        // The tabs are copied into a new list, so the caller holds them as they stood at this
        // call.
        var modified = new List<ManifestTab>();
        modified.AddRange(Tabs.OfType<ManifestTab>().Where(tab => tab.Modified));
        return modified;
    }

    private Task AskBeforeDiscardingAsync(IReadOnlyList<ManifestTab> modified, Func<Task> then, Action? kept = null)
    {
        // With nothing modified, the move goes ahead at once without asking.
        if (modified.Count == 0)
        {
            return then();
        }
        // A pending exchange is replaced, and its move is told first that its changes were kept.
        _discarding?.Kept?.Invoke();
        _discarding = new()
        {
            Text = modified.Count == 1
                ? Text["Cluster_Discard_Text_One", LabelOf(modified[0])]
                : Text["Cluster_Discard_Text_Many", modified.Count],
            Tabs = modified,
            Then = then,
            Kept = kept,
        };
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the discard exchange without discarding, and tells the move that asked that the changes
    /// were kept.
    /// </summary>
    private void KeepTheChanges()
    {
        // The callback is taken before the exchange is cleared, so it runs with no exchange
        // pending.
        var kept = _discarding?.Kept;
        _discarding = null;
        kept?.Invoke();
    }

    private async Task DiscardAsync(Discarding discarding)
    {
        // Cleared before Then runs, so Then can open a new exchange of its own.
        _discarding = null;
        Drop(discarding.Tabs);
        KeepTheSession();
        await discarding.Then();
    }

    /// <summary>
    /// Drops the edit and the apply refusal of every tab the engineer writes off.
    /// </summary>
    private static void Drop(IReadOnlyList<ManifestTab> tabs)
    {
        foreach (var tab in tabs)
        {
            tab.DropTheEdit();
            tab.ApplyRefusal = null;
        }
    }


    /// <summary>
    /// Reports that the confirmations could not be saved, with the failure's message as the detail.
    /// </summary>
    private void SayTheConfirmationsUnsaved(Exception refusal) =>
        NotifyError(Text["Cluster_Confirmations_Unsaved"], refusal.Message);
    #endregion
}
