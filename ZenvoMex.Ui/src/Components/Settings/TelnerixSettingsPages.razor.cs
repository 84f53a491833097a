/*
 * Builds the settings dialog's two pages, one for log display options and one for kubeconfig, and
 * keeps two values for each: a working value the user edits and the value in force. Two watches
 * started at initialization pass each section's in-force value to Take, which also seeds the
 * working value until the user has changed that page. A page reports changes while its working
 * value differs from the value in force. Its Apply sends a save command and adopts the working
 * value as in force only if the send does not throw. Dispose cancels the token shared by both
 * watches.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using ZenvoMex.Domain.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace ZenvoMex.Ui.Components.Settings;

/// <summary>
/// The <c>Settings</c> dialog's pages, saved as the app's sections: App logs,
/// Kubeconfig. Each page watches its own section for the value in force and saves the
/// choice through <see cref="SaveDesktopSettingsSection{TValue}"/> when its <c>Apply</c>
/// runs, taking it as the value in force only once the save has succeeded.
/// </summary>
public sealed class TelnerixSettingsPages : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled and disposed in Dispose; both watches started in OnInitialized are given its
    /// token.
    /// </summary>
    private readonly CancellationTokenSource _gone = new();
    /// <summary>
    /// Working value that the log checkboxes edit; HasChanges compares it with _logsInForce using
    /// value equality.
    /// </summary>
    private AppLogOptions _logs = AppLogOptions.Default;
    private AppLogOptions _logsInForce = AppLogOptions.Default;
    private AppKubeconfig _kubeconfig = AppKubeconfig.Default;
    private AppKubeconfig _kubeconfigInForce = AppKubeconfig.Default;

    // Whether the user has picked this session. A dialog opens on the value in force, but a
    // value that lands after the user has chosen must not land over that choice (see Take).
    private bool _logsChosen;
    private bool _kubeconfigChosen;

    private IReadOnlyList<SettingsPage> _pages = [];

    /// <summary>
    /// Invoked when the settings dialog is closed.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IStringLocalizer<TelnerixSettingsPages> Text { get; set; } = null!;

    [Inject]
    private ILogger<TelnerixSettingsPages> Log { get; set; } = null!;

    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// Each HasChanges and IsComplete closure reads the fields when it is called, so the list
    /// tracks edits without being rebuilt.
    /// </summary>
    private IReadOnlyList<SettingsPage> PagesOfTelnerix() =>
    [
        new()
        {
            Key = "logs",
            Name = Text["TelnerixSettingsPages_Logs"],
            Keywords = [Text["TelnerixSettingsPages_SoftWrap"], Text["TelnerixSettingsPages_Timestamps"]],
            Content = LogsPage,
            HasChanges = () => _logs != _logsInForce,
            Apply = KeepTheLogsAsync
        },
        new()
        {
            Key = "kubeconfig",
            Name = Text["TelnerixSettingsPages_Kubeconfig"],
            Keywords = [Text["TelnerixSettingsPages_Kubeconfig_Environment"], Text["TelnerixSettingsPages_Kubeconfig_Files"]],
            Content = KubeconfigPage,
            HasChanges = () => _kubeconfig != _kubeconfigInForce,
            IsComplete = () => _kubeconfig.IsComplete,
            Apply = KeepTheKubeconfigAsync
        }
    ];

    protected override void OnInitialized()
    {
        _pages = PagesOfTelnerix();

        // Follow each section's value in force; Take seeds a page only while the user has
        // not chosen on it.
        Watches.FollowAsync(
            Dispatcher,
            new WatchDesktopSettingsSection<AppLogOptions>(),
            inForce => InvokeAsync(() => Take(inForce)),
            Log,
            _ => Task.CompletedTask,
            _gone.Token);

        Watches.FollowAsync(
            Dispatcher,
            new WatchDesktopSettingsSection<AppKubeconfig>(),
            inForce => InvokeAsync(() => Take(inForce)),
            Log,
            _ => Task.CompletedTask,
            _gone.Token);
    }

    /// <summary>
    /// Example: the value in force has soft wrap off and the user ticks it, so _logs has soft wrap
    /// on and _logsChosen is true. A later in-force value with timestamps on updates only
    /// _logsInForce, and HasChanges still reports the difference.
    /// </summary>
    private void Take(AppLogOptions inForce)
    {
        _logsInForce = inForce;

        if (!_logsChosen)
        {
            _logs = inForce;
        }

        // Re-render is requested here because nothing else triggers one after a watch callback.
        StateHasChanged();
    }

    private void Take(AppKubeconfig inForce)
    {
        _kubeconfigInForce = inForce;

        if (!_kubeconfigChosen)
        {
            _kubeconfig = inForce;
        }

        StateHasChanged();
    }

    private async Task KeepTheLogsAsync(CancellationToken cancellationToken)
    {
        // The value is captured before the await, so edits made while saving are not marked as in
        // force. If SendAsync throws, the assignment below is skipped and the page still shows
        // changes.
        var kept = _logs;

        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<AppLogOptions>(kept), cancellationToken);

        // Reached only after the send completes, so the page stops reporting changes only for a
        // value that was saved.
        _logsInForce = kept;
    }

    private async Task KeepTheKubeconfigAsync(CancellationToken cancellationToken)
    {
        var kept = _kubeconfig;

        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<AppKubeconfig>(kept), cancellationToken);

        _kubeconfigInForce = kept;
    }

    private void SoftWrap(bool wrapped)
    {
        // Set before the edit so later watch values stop overwriting the user's choice; nothing in
        // this class clears it.
        _logsChosen = true;
        _logs = _logs with { SoftWrap = wrapped };
    }

    private void Timestamps(bool shown)
    {
        _logsChosen = true;
        _logs = _logs with { Timestamps = shown };
    }

    /// <summary>
    /// Takes the whole value reported by the kubeconfig child and marks the page chosen, like the
    /// checkbox handlers do.
    /// </summary>
    private void ChooseKubeconfig(AppKubeconfig kubeconfig)
    {
        _kubeconfigChosen = true;
        _kubeconfig = kubeconfig;
    }

    /// <summary>
    /// The selected file is kept apart from _kubeconfig, so choosing one neither marks the page
    /// chosen nor affects HasChanges.
    /// </summary>
    private void SelectKubeconfigFile(string path) => _kubeconfigFile = path;

    private string? _kubeconfigFile;

    /// <summary>
    /// Renders only the dialog. Each page's body comes from its Content fragment, which receives
    /// the busy flag.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsDialog>(0);
        builder.AddComponentParameter(1, "Pages", _pages);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();
    }

    /// <summary>
    /// The busy flag, supplied by the caller of Content, disables both checkboxes; each change goes
    /// to SoftWrap or Timestamps.
    /// </summary>
    private RenderFragment LogsPage(bool busy) => builder =>
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-checkboxes");

        builder.OpenComponent<Checkbox>(6);
        builder.AddComponentParameter(7, "data-field", "soft-wrap");
        builder.AddComponentParameter(8, "Label", Text["TelnerixSettingsPages_SoftWrap"].Value);
        builder.AddComponentParameter(9, "Checked", _logs.SoftWrap);
        builder.AddComponentParameter(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SoftWrap));
        builder.AddComponentParameter(11, "Disabled", busy);
        builder.CloseComponent();

        builder.OpenComponent<Checkbox>(13);
        builder.AddComponentParameter(14, "data-field", "timestamps");
        builder.AddComponentParameter(15, "Label", Text["TelnerixSettingsPages_Timestamps"].Value);
        builder.AddComponentParameter(16, "Checked", _logs.Timestamps);
        builder.AddComponentParameter(17, "CheckedChanged", EventCallback.Factory.Create<bool>(this, Timestamps));
        builder.AddComponentParameter(18, "Disabled", busy);
        builder.CloseComponent();

        builder.CloseElement();
    };

    /// <summary>
    /// Binds the child both ways: KubeconfigChanged feeds ChooseKubeconfig, and SelectedFileChanged
    /// feeds SelectKubeconfigFile.
    /// </summary>
    private RenderFragment KubeconfigPage(bool busy) => builder =>
    {
        builder.OpenComponent<KubeconfigSettings>(19);
        builder.AddComponentParameter(20, "Kubeconfig", _kubeconfig);
        builder.AddComponentParameter(21, "KubeconfigChanged", EventCallback.Factory.Create<AppKubeconfig>(this, ChooseKubeconfig));
        builder.AddComponentParameter(22, "SelectedFile", _kubeconfigFile);
        builder.AddComponentParameter(23, "SelectedFileChanged", EventCallback.Factory.Create<string>(this, SelectKubeconfigFile));
        builder.AddComponentParameter(24, "Busy", busy);
        builder.CloseComponent();
    };
}
