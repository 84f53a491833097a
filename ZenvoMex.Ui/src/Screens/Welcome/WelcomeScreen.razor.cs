using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Desktop.Ui.Screens.Welcome;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Application.Layout;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Settings;
using ZenvoMex.Domain.Sessions;
using ZenvoMex.Ui.Components.Clusters;
using ZenvoMex.Ui.Components.Shell;
using ZenvoMex.Ui.Screens.Cluster;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;

namespace ZenvoMex.Ui.Screens.Welcome;

/// <summary>Every context the private kubeconfig offers, for the user to pick one.</summary>
public sealed partial class WelcomeScreen : IDisposable
{
    const string TheAzureProvider = "Azure";
    const string TheEdit = "edit";
    const string TheRemoval = "remove";

    /// <summary>How long an opening may take before its loader is shown.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(150);

    /// <summary>Kept on screen once it has appeared, so a fast answer does not blink it off.</summary>
    public static readonly TimeSpan LoaderMinimum = TimeSpan.FromMilliseconds(400);

    readonly EventCallback<string> _searched;
    readonly EventCallback<ProjectListSelection> _selectionChanged;
    readonly ObservedState<WelcomeList?> _list = new();
    // What the frame is told, handed to it again on every change.
    readonly ObservedState<Reading> _reading = new(new(true, null, false, null, true, false));
    readonly CancellationTokenSource _left = new();

    /// <summary>
    /// Compared by reference: every Update makes a new record, so each change redraws, even when
    /// the values are equal.
    /// </summary>
    readonly ObservedState<Over> _over = new(new(), ReferenceEqualityComparer.Instance);
    readonly RenderFragment<WelcomeList?> _drawList;
    readonly RenderFragment _body;
    readonly RenderFragment _footer;
    readonly RenderFragment _actions;
    readonly RenderFragment _overlays;
    readonly RenderFragment<Reading> _drawFrame;
    readonly RenderFragment<Over> _drawOver;

    SpacedAsk<WelcomeContexts>? _listing;

    /// <summary>The last query asked, so its answer knows which search and selection it was for.</summary>
    ListWelcomeContexts? _lastAsked;

    ZenvoMex.Application.Clusters.WelcomeContexts? _welcome;
    string? _selected;
    bool _loading;
    bool _gone;
    Button? _reload;
    Button? _keep;
    WelcomeFrame? _frame;
    ProjectList? _clusters;
    CancellationTokenSource? _cancelling;
    Func<ValueTask>? _focusAfterRender;
    string? _connecting;
    bool _connectingShown;
    bool _inBrowser;
    RefusedConnection? _refused;
    string? _version;
    bool _everRead;
    bool _reopeningAsked;
    bool _interactive;
    bool _readFailed;

    string _search = string.Empty;
    string _shownSearch = string.Empty;
    AppKubeconfig _kubeconfig = AppKubeconfig.Default;

    // True until the splash is let go of: a reopening may still follow the first read.
    bool _reopening = true;

    public WelcomeScreen()
    {
        // No receiver is given, so invoking these callbacks does not re-render this component by
        // itself. Redraws come from the ObservedState values.
        _searched = new EventCallback<string>(null, Search);
        _selectionChanged = new EventCallback<ProjectListSelection>(null, Select);
        _drawFrame = DrawFrame;
        _drawOver = DrawOver;
        _drawList = DrawList;
        // The fragments are built once and kept, so the frame gets the same instances on every
        // redraw.
        _body = DrawBody();
        _footer = DrawFooter();
        _actions = DrawActions();
        _overlays = DrawOverlays();
    }

    [Inject] ZenvoMex.Ui.Components.Clusters.ClusterRefusalTexts Refusals { get; set; } = null!;

    [Inject] Jalronor.Sdk.Application.Dispatching.IDispatcher Dispatcher { get; set; } = null!;

    [Inject] TimeProvider Time { get; set; } = null!;

    [Inject] WindowNotificationCentre Notifications { get; set; } = null!;

    [Inject] ClusterSession Session { get; set; } = null!;

    [Inject] NavigationManager Navigation { get; set; } = null!;

    [Inject] VersionRunning Version { get; set; } = null!;

    [Inject] ILogger<WelcomeScreen> Log { get; set; } = null!;

    [Inject] IStringLocalizer<WelcomeScreen> Text { get; set; } = null!;

    [Inject] IStringLocalizer<App> AppText { get; set; } = null!;

    string ProductName => AppText["App_ProductName"];

    // Read from files, the sentence names them; read from the environment, it says so.
    string LoadingText => _kubeconfig.Source == AppKubeconfigSource.Files
        ? Text["Welcome_Loading_Files", string.Join(", ", _kubeconfig.Files)]
        : Text["Welcome_Loading_Environment"];

    /// <summary>What a row's menu holds: editing and removing.</summary>
    IReadOnlyList<PopupCell> MenuCells => new PopupCell[]
    {
        new PopupLine { Key = TheEdit, Label = Text["Welcome_EditContext"], Icon = "general/edit" },
        new PopupLine { Key = TheRemoval, Label = Text["Welcome_RemoveContext"], Icon = "general/remove" }
    };

    public void Dispose()
    {
        _gone = true;
        // Cancels the version read, the kubeconfig watch and any pending reopen query. _gone
        // covers continuations that were already scheduled.
        _left.Cancel();
        _left.Dispose();
        // _listing is null if the component is disposed before initialisation.
        _listing?.Dispose();
    }

    WelcomeContextWords Words => new()
    {
        Path = Text["Welcome_Path"].Value,
        MissingCluster = Text["Welcome_MissingCluster"].Value,
        MissingUser = Text["Welcome_MissingUser"].Value
    };

    protected override Task OnInitializedAsync()
    {
        // Taken at the top so `ShowsAFailure` below already knows one is pending.
        _refused = Session.TakeRefusal();
        // The frame's first state was built before the refusal was known. This marks it as failed
        // before the first render.
        _reading.Set(_reading.Value with { Failed = ShowsAFailure });
        _listing = new SpacedAsk<WelcomeContexts>(Time,
            OptionSearch.Interval,
            InvokeAsync,
            ShownAsync,
            FailedAsync);

        _ = WatchTheKubeconfigAsync(_left.Token);
        // The watch runs in the background, while initialisation waits only for the version.
        return SayTheVersionAsync();
    }

    Task WatchTheKubeconfigAsync(CancellationToken cancellationToken) =>
        Watches.FollowAsync(Dispatcher, new WatchDesktopSettingsSection<AppKubeconfig>(),
            kubeconfig => InvokeAsync(() => ReadWhenTheKubeconfigChanged(kubeconfig)),
            Log,
            failure => InvokeAsync(() =>
            {
                // Without the setting the list is still read once, with what is known.
                if (!_everRead && !_gone)
                {
                    // Runs only if nothing has read the list yet. A failure after a successful
                    // read keeps the list that is shown.
                    _ = ReadAsync();
                }
            }),
            cancellationToken);

    async Task SayTheVersionAsync()
    {
        try
        {
            _version = await Version.ReadAsync(_left.Token);
        }
        catch (OperationCanceledException)
        {
            // The screen was left, so nothing is shown.
            return;
        }

        if (_gone)
        {
            return;
        }

        _reading.Set(_reading.Value with { Version = _version });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _interactive = true;
            ReopenOnce();
        }

        // Cleared before awaiting, so a render that happens during the focus call does not run it
        // twice.
        if (_focusAfterRender is { } focus)
        {
            _focusAfterRender = null;
            await focus();
        }
    }

    Task ReloadAsync() => ReadAsync();

    void ReadWhenTheKubeconfigChanged(AppKubeconfig kubeconfig)
    {
        // Before the first read, any value, including the default, starts a read. After that, only
        // a real change does.
        if (_gone || (_everRead && kubeconfig == _kubeconfig))
        {
            return;
        }

        _kubeconfig = kubeconfig;
        _ = ReadAsync();
    }

    async Task ReloadFromTheEmptyAsync()
    {
        await ReadAsync();

        var welcome = _welcome;

        if (welcome is null)
        {
            return;
        }

        // Focus moves to whatever the new reading leaves to act on.
        if (welcome.List.Unreadable is not null)
        {
            // An unreadable config focuses Reload, matches focus the list, and a search with no
            // matches focuses the search box. An empty config sets no focus.
            _focusAfterRender = () => _reload?.FocusAsync() ?? ValueTask.CompletedTask;
        }
        else if (welcome.Shown > 0)
        {
            _focusAfterRender = () => _clusters?.FocusAsync() ?? ValueTask.CompletedTask;
        }
        else if (welcome.Count > 0)
        {
            _focusAfterRender = () => _frame?.FocusSearchAsync() ?? ValueTask.CompletedTask;
        }
    }

    Task ReadAsync()
    {
        // Set before the read, so a kubeconfig that arrives later with the same value as the
        // default still counts as already read.
        _everRead = true;
        ShowTheReading(loading: true);

        // The list reading is shown as loading before the query starts. NowAsync asks at once
        // instead of waiting out the search interval.
        return _listing!.NowAsync(Asking());
    }

    Func<CancellationToken, Task<WelcomeContexts>> Asking()
    {
        var query = new ListWelcomeContexts
        {
            Search = _search,
            Selected = _selected,
            Listed = _loading ? null : _welcome?.List,
            Words = Words
        };

        _lastAsked = query;

        return token => Dispatcher.QueryAsync(query, token);
    }

    Task ShownAsync(WelcomeContexts welcome)
    {
        // Read before _welcome is replaced. A newer Search call may already have overwritten
        // _lastAsked, and in that case the check below compares against the newer question.
        var asked = _lastAsked;
        _welcome = welcome;
        _readFailed = false;
        // The search this answer was asked for, not whatever has been typed since.
        _shownSearch = asked?.Search ?? string.Empty;

        // A selection the user made while the read was out outranks the answer's.
        if (asked is null || _selected == asked.Selected)
        {
            _selected = welcome.Selected;
        }

        ShowTheReading(loading: false);
        Show();

        // The first successful read may be the one that makes a reopening possible, when the first
        // render came earlier.
        ReopenOnce();

        return Task.CompletedTask;
    }

    // Once, and only once the first render is done and a list has been read.
    void ReopenOnce()
    {
        if (_reopeningAsked || !_interactive || _welcome is null)
        {
            return;
        }

        _reopeningAsked = true;
        _ = ReopenAsync();
    }

    async Task ReopenAsync()
    {
        var leaving = false;

        try
        {
            var named = await Dispatcher.QueryAsync(new TakeProjectToReopen(), _left.Token);

            // The name to reopen is taken once. If the window is gone, nothing is named, or the
            // current list does not offer it, the splash is let go of in finally.
            if (_gone || named is null || _welcome?.Opens(named) != true)
            {
                return;
            }

            _selected = named;
            leaving = await OpenAsync(named);
        }
        catch (OperationCanceledException) when (_gone)
        {
            // Losing the read is not losing the window.
        }
        catch (Exception failure) when (failure is not OperationCanceledException)
        {
            await DispatchExceptionAsync(failure);
        }
        finally
        {
            // Skipped only when OpenAsync navigated away. Every other outcome, including a refusal
            // or a failure, lets the splash go.
            if (!leaving)
            {
                EndTheReopening();
            }
        }
    }

    void EndTheReopening()
    {
        // Makes ending idempotent: the sign-in path may already have let the splash go.
        if (!_reopening)
        {
            return;
        }

        LetGoOfTheSplash();
        TellTheFrame();
    }

    /// <summary>Lets the splash go, so the first screen shows.</summary>
    void LetGoOfTheSplash()
    {
        _reopening = false;
        Session.ShowTheFirstScreen();
    }

    Task FailedAsync(Exception failure)
    {
        _readFailed = true;

        // Once a reopening has been asked for, it lets the splash go itself.
        if (_reopening && !_reopeningAsked)
        {
            LetGoOfTheSplash();
        }

        ShowTheReading(loading: false);

        // And never silently: an unreadable config is something the user can fix.
        return DispatchExceptionAsync(failure);
    }

    /// <summary>A read failed, an opening was refused, or the kubeconfig could not be read.</summary>
    bool ShowsAFailure => _readFailed || _refused is not null || _welcome?.List.Unreadable is not null;

    void ShowTheReading(bool loading)
    {
        _loading = loading;
        TellTheFrame();
    }

    void TellTheFrame() =>
        _reading.Set(new Reading(
            _loading,
            LoadingText,
            _welcome is not null,
            _version,
            _reopening,
            ShowsAFailure));

    void Show()
    {
        if (_welcome is { } welcome)
        {
            _list.Set(new WelcomeList(welcome, _selected, _connectingShown ? _connecting : null,
                _connectingShown && _inBrowser, _shownSearch, _refused,
                _kubeconfig.Source == AppKubeconfigSource.Files
                    ? "Welcome_Empty_Files" : "Welcome_Empty_Text"));
        }

        TellTheFrame();
    }

    void Search(string search)
    {
        _search = search;
        // Typing goes through the spaced ask, so fast keystrokes are spaced by
        // OptionSearch.Interval.
        _listing?.Ask(Asking());
    }

    async Task<ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection>> ConnectAsync(
        string name, CancellationToken cancellationToken)
    {
        var kept = NamespaceChoice.None;

        try
        {
            // The namespace last used for this context is reused. Any other failure of this query
            // ends the attempt.
            kept = (await Dispatcher.QueryAsync(
                new GetEditorSession<TelnerixSession>(TelnerixWindowLayout.ScopeOf(name)),
                cancellationToken)).Namespace;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // An unreadable session is no reason not to connect.
        }

        return await Dispatcher.SendAsync(new ConnectToCluster { Context = name, Namespace = kept },
            cancellationToken);
    }

    async Task<bool> OpenAsync(string name)
    {
        // One opening at a time; another row waits its turn rather than talking over this one.
        if (_connecting is not null || _welcome?.Opens(name) != true)
        {
            return false;
        }

        // _connectingShown starts false, so the row only turns busy once the loader delay has
        // passed or a browser sign-in begins.
        _connecting = name;
        _connectingShown = false;
        _refused = null;
        Show();

        // The source is published in _cancelling, so CancelTheOpening can reach it, and both
        // sources are disposed when this method returns. _cancelling is set back to null before
        // that on each path that gets past the wait.
        using var cancelling = _cancelling = new CancellationTokenSource();
        using var shown = new CancellationTokenSource();
        var answer = ConnectSigningInAsync(name, cancelling.Token);

        // Not one await behind the call: the loader comes up while the answer is still out.
        var wait = answer.IsCompleted ? Task.CompletedTask : ShowTheConnectionAsync(shown.Token);

        ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection> result;

        try
        {
            // WaitAsync lets the cancel button stop the wait at once, even if the connect or
            // sign-in call itself does not notice the token; the answer task keeps running and is
            // handed to GiveUpOnTheOpening.
            result = await answer.WaitAsync(cancelling.Token);
        }
        catch (OperationCanceledException)
        {
            // Stopping the loader timer here means a loader that has not appeared yet never will.
            await shown.CancelAsync();
            _cancelling = null;

            // A connection that still arrives later is closed, never left open.
            GiveUpOnTheOpening(answer);
            return false;
        }
        catch
        {
            await shown.CancelAsync();
            _cancelling = null;
            _connecting = null;
            _connectingShown = false;
            _inBrowser = false;
            Show();
            throw;
        }

        // The timer is stopped before waiting on it, so a slow answer does not also wait out the
        // delay. Only the minimum display time can still hold things up.
        await shown.CancelAsync();
        _cancelling = null;
        // If the loader did appear, this waits out LoaderMinimum before moving on. For example, an
        // answer at 200 ms shows the loader at 150 ms and keeps it until about 550 ms.
        await wait;

        if (result.Reached is { } connection)
        {
            // Another cluster still open in this window is closed before this one takes its place.
            if (Session.Connection is { } open && open.Context != connection.Context)
            {
                await Dispatcher.SendAsync(new CloseCluster { Context = open.Context });
            }

            Session.Open(connection);
            // Returns true so ReopenAsync knows the window is leaving, and does not let go of the
            // splash from a screen that is going away.
            Navigation.NavigateTo(ClusterScreen.AddressOf(connection.Context), false, false);
            return true;
        }

        _connecting = null;
        _connectingShown = false;
        _inBrowser = false;

        // With the row that refused, and the words only that refusal carries, until the next opening.
        _refused = new RefusedConnection { Context = name, Refusal = result.Refusal! };
        Show();

        return false;
    }

    // When the connection asks for an Azure sign-in, the sign-in is part of this same attempt:
    // its loader says so, and a successful sign-in connects once more.
    async Task<ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection>>
        ConnectSigningInAsync(string name, CancellationToken cancellationToken)
    {
        var attempt = await ConnectAsync(name, cancellationToken);

        // Only this refusal code starts a sign-in. Any other refusal, or a success, goes straight
        // back to OpenAsync.
        if (attempt.Refusal is not { Code: nameof(RefusalCode.AzureSignInNeeded) })
        {
            return attempt;
        }

        _inBrowser = true;
        // The browser state is shown at once, without the loader delay, because the user has to
        // act in another window.
        _connectingShown = true;

        if (_reopening)
        {
            // The browser may take long; the user should see the window meanwhile.
            LetGoOfTheSplash();
        }

        Show();

        var signedIn = await Dispatcher.SendAsync(new SignInToAzure { Context = name }, cancellationToken);

        _inBrowser = false;
        Show();

        // SignedIn connects a second time with the same token. Any other outcome counts as a cancel,
        // so OpenAsync treats it as the user giving up, with no refusal banner.
        return signedIn.Outcome switch
        {
            AzureSignInOutcome.SignedIn => await ConnectAsync(name, cancellationToken),
            AzureSignInOutcome.Refused => ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection>
                .Refused(signedIn.Refusal),
            _ => throw new OperationCanceledException(cancellationToken)
        };
    }

    /// <summary>Stops waiting on the opening under way; the late answer is dealt with by OpenAsync.</summary>
    void CancelTheOpening() => _cancelling?.Cancel();

    void GiveUpOnTheOpening(Task<ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection>> late)
    {
        _connecting = null;
        _connectingShown = false;
        _inBrowser = false;
        Show();

        // After a cancel, focus goes back to the list, where the busy row was.
        _focusAfterRender = () => _clusters?.FocusAsync() ?? ValueTask.CompletedTask;

        _ = ReleaseTheLateConnectionAsync(late);
    }

    // Frees the cluster we opened the moment nothing is waiting on the answer any more.
    async Task ReleaseTheLateConnectionAsync(
        Task<ConnectionAttempt<ZenvoMex.Contracts.Clusters.ClusterConnection>> late)
    {
        try
        {
            // Only a connection that was actually reached needs closing. A refusal or a cancel
            // leaves nothing open.
            if ((await late).Reached is { } connection)
            {
                await Dispatcher.SendAsync(new CloseCluster { Context = connection.Context });
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            await DispatchExceptionAsync(failure);
        }
    }

    void OpenTheMenu(ProjectMenuRequest asked, bool fromTheList)
    {
        if (asked.Project is not { } context)
        {
            return;
        }

        // A menu opened from the list is anchored to the list element when it is drawn. One opened
        // from the row's more button is not.
        _over.Update(over => over with { Menu = new OpenMenu(context.Id, asked.Origin, fromTheList) });
    }

    void CloseTheMenu() => _over.Update(over => over with { Menu = null });

    async Task ChooseInTheMenuAsync(string name, string key)
    {
        CloseTheMenu();

        // Any key other than edit is treated as removal. The menu only offers these two.
        if (key == TheEdit)
        {
            await EditAsync(name);
        }
        else
        {
            AskToRemove(name);
        }
    }

    async Task ShowTheConnectionAsync(CancellationToken over)
    {
        try
        {
            // Uses the injected TimeProvider, so tests can drive the delay.
            await Task.Delay(LoaderDelay, Time, over);
        }
        catch (OperationCanceledException)
        {
            return; // Over before the delay: nothing was ever shown.
        }

        // The timer continues off the render context, so the state change is marshalled back onto
        // it.
        await InvokeAsync(() =>
        {
            _connectingShown = true;
            Show();
        });

        // Unconditional, on purpose: cancelling AFTER this returns must not flash the drawer away.
        await Task.Delay(LoaderMinimum, Time, CancellationToken.None);
    }

    void Select(ProjectListSelection selection)
    {
        _selected = selection.Project;
        Show();
    }

    async Task EditAsync(string name)
    {
        var read = await Dispatcher.QueryAsync(new GetContextForEdit { Context = name });

        if (read.Context is { } context)
        {
            _over.Update(over => over with { Editing = context, EditRefusal = null });
            return;
        }

        // Gone between the menu and now (another window, or the config was swapped).
        await RefuseAsync(read.Refusal!);
    }

    async Task SaveAsync(EditContext edit)
    {
        var answer = await Dispatcher.SendAsync(edit);

        // Only refusals the user can fix in the dialog stay in it. Every other refusal closes the
        // dialog and is reported window-wide.
        if (answer.Refusal is { Kind: ContextRefusalKind.EmptyName or ContextRefusalKind.DuplicateName } refusal)
        {
            // Inline: the user's work is still in the fields, and the sentence has to live
            // where the fix is.
            _over.Update(over => over with { EditRefusal = refusal });
            return;
        }

        CloseTheEdit();

        if (answer.Refusal is not null)
        {
            await RefuseAsync(answer.Refusal);
        }
        else
        {
            // A renamed context stays the selected one.
            _selected = answer.Name;
            await ReadAfterTheChangeAsync();
        }
    }

    async Task NewAsync()
    {
        var read = await Dispatcher.QueryAsync(new GetNewContextChoices());
        var choices = read.Choices;

        if (choices is not null)
        {
            _over.Update(over => over with { Adding = choices, AddRefusal = null });
            return;
        }

        await RefuseAsync(read.Refusal!);
    }

    async Task AddAsync(AddContext addition)
    {
        var answer = await Dispatcher.SendAsync(addition);

        // The same rule as editing: each field refusal the add dialog can show keeps the dialog
        // open.
        if (answer.Refusal is { Kind: ContextRefusalKind.EmptyName or ContextRefusalKind.DuplicateName
                or ContextRefusalKind.EmptyClusterName or ContextRefusalKind.DuplicateCluster
                or ContextRefusalKind.InvalidServer or ContextRefusalKind.UnreadableAuthority
                or ContextRefusalKind.EmptyUserName or ContextRefusalKind.DuplicateUser
                or ContextRefusalKind.EmptyToken } refusal)
        {
            _over.Update(over => over with { AddRefusal = refusal });
            return;
        }

        CloseTheAddition();

        if (answer.Refusal is not null)
        {
            await RefuseAsync(answer.Refusal);
        }
        else
        {
            _selected = answer.Name;
            await ReadAfterTheChangeAsync();
        }
    }

    void CloseTheAddition() => _over.Update(over => over with { Adding = null, AddRefusal = null });

    void CloseTheEdit() => _over.Update(over => over with { Editing = null, EditRefusal = null });

    void AskToRemove(string name) => _over.Update(over => over with { Removing = name });

    void KeepTheContext() => _over.Update(over => over with { Removing = null });

    // Focus goes to the safe answer, so a stray Enter keeps the context.
    async Task FocusTheKeepingAsync()
    {
        if (_keep is not null)
        {
            await _keep.FocusAsync();
        }
    }

    async Task RemoveAsync(string name)
    {
        // The confirmation closes before the command is sent, so it cannot be confirmed twice.
        KeepTheContext();

        var answer = await Dispatcher.SendAsync(new RemoveContext { Context = name });

        if (answer.Refusal is { } refusal)
        {
            await RefuseAsync(refusal);
            return;
        }

        await ReadAfterTheChangeAsync();
    }

    // A change's own answer hands focus to the most specific control that still exists.
    async Task ReadAfterTheChangeAsync()
    {
        await ReadAsync();

        if (_welcome is { Shown: > 0 })
        {
            _focusAfterRender = () => _clusters?.FocusAsync() ?? ValueTask.CompletedTask;
        }
        else if (_welcome is { Count: > 0 })
        {
            _focusAfterRender = () => _frame?.FocusSearchAsync() ?? ValueTask.CompletedTask;
        }
        else
        {
            // With no contexts left, Reload is the only control certain to exist.
            _focusAfterRender = () => _reload?.FocusAsync() ?? ValueTask.CompletedTask;
        }
    }

    /// <summary>Tells the user, window-wide, why a context change was refused; a context that is
    /// gone re-reads the list.</summary>
    async Task RefuseAsync(ContextRefusal refusal)
    {
        // A refusal with no subject formats its title with an empty name.
        var name = refusal.Subject ?? string.Empty;
        var key = KeyOf(refusal.Kind);

        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Message = key,
            Kind = NotificationKind.Error,
            Title = Text[key, name],
            Text = refusal.Kind is ContextRefusalKind.UnreadableFile or ContextRefusalKind.UnwritableFile
                ? refusal.Message
                : null
        });

        // The list still shows the context that is no longer there.
        if (refusal.Kind is ContextRefusalKind.UnknownContext)
        {
            await ReadAsync();
        }
    }

    /// <summary>
    /// Every kind must map to a message key. A kind added without an entry throws instead of
    /// showing a missing text.
    /// </summary>
    static string KeyOf(ContextRefusalKind kind) => kind switch
    {
        ContextRefusalKind.UnwritableFile => "Welcome_Unwritable",
        ContextRefusalKind.UnreadableFile => "Welcome_UnreadableFile",
        ContextRefusalKind.UnknownContext => "Welcome_UnknownContext",
        ContextRefusalKind.UnknownCluster => "Welcome_UnknownCluster",
        ContextRefusalKind.UnknownUser => "Welcome_UnknownUser",
        ContextRefusalKind.EmptyName => "Welcome_EmptyName",
        ContextRefusalKind.DuplicateName => "Welcome_DuplicateName",
        ContextRefusalKind.UnknownFile => "Welcome_UnknownFile",
        ContextRefusalKind.EmptyClusterName => "Welcome_EmptyClusterName",
        ContextRefusalKind.DuplicateCluster => "Welcome_DuplicateCluster",
        ContextRefusalKind.InvalidServer => "Welcome_InvalidServer",
        ContextRefusalKind.UnreadableAuthority => "Welcome_UnreadableAuthority",
        ContextRefusalKind.EmptyUserName => "Welcome_EmptyUserName",
        ContextRefusalKind.DuplicateUser => "Welcome_DuplicateUser",
        ContextRefusalKind.EmptyToken => "Welcome_EmptyToken",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "A context was refused for no kind known.")
    };

    sealed record WelcomeList(
        WelcomeContexts Welcome,
        string? Selected,
        string? Busy,
        bool InBrowser,
        string Search,
        RefusedConnection? Refused,
        string EmptyKey);

    sealed record Reading(bool Loading, string? Text, bool Read, string? Version, bool Reopening, bool Failed);

    sealed record OpenMenu(string Context, PopupOrigin Origin, bool FromTheList);

    sealed record Over
    {
        public OpenMenu? Menu { get; init; }

        public NewContextChoices? Adding { get; init; }

        public ContextRefusal? AddRefusal { get; init; }

        public EditableContext? Editing { get; init; }

        public ContextRefusal? EditRefusal { get; init; }

        public string? Removing { get; init; }
    }
}
