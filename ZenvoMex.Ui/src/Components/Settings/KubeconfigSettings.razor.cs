using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Ui.Components.Tables;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Settings;

/// <summary>
/// Where the application reads its clusters from — the merged Kubernetes environment, or a list
/// of kubeconfig files — and, for the latter, the files themselves.
/// </summary>
public sealed partial class KubeconfigSettings : ComponentBase, IDisposable
{
    private readonly string _ids = $"kubeconfig-{Guid.NewGuid():N}";
    private readonly CancellationTokenSource _closing = new();
    private KubeconfigFileList? _described;
    private IReadOnlyList<string>? _describedFor;
    private IReadOnlyList<string>? _filesOf;
    /// <summary>
    /// Rows are keyed by path, so IndexOf and selection look rows up by their path.
    /// </summary>
    private TableRows<KubeconfigFile> _files = TableRows<KubeconfigFile>.Of([], static (KubeconfigFile file) => file.Path);

    /// <summary>The kubeconfig being described.</summary>
    [Parameter, EditorRequired] public required AppKubeconfig Kubeconfig { get; set; }

    /// <summary>Raised with a <see cref="Kubeconfig"/> carrying the change.</summary>
    [Parameter] public EventCallback<AppKubeconfig> KubeconfigChanged { get; set; }

    /// <summary>The path chosen in the files list, or <c>null</c>.</summary>
    [Parameter] public string? SelectedFile { get; set; }

    /// <summary>Raised with the path chosen in the files list.</summary>
    [Parameter] public EventCallback<string?> SelectedFileChanged { get; set; }

    /// <summary>Whether the host is writing, so the controls hold still.</summary>
    [Parameter] public bool Busy { get; set; }

    [CascadingParameter] private DesktopHostKind Host { get; set; }
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private IStringLocalizer<KubeconfigSettings> Text { get; set; } = null!;

    /// <summary>The web demo keeps its clusters to itself, so the option is offered but off.</summary>
    private string? UnavailableInTheDemo =>
        Host == DesktopHostKind.WebDemo ? Text["KubeconfigSettings_UnavailableInTheDemo"].Value : null;

    /// <summary>Groups the source choice, so one radio pair is tabbed and arrowed as such.</summary>
    private string SourceName => $"{_ids}-source";

    /// <summary>The files the environment merges, so the option says where it reads from.</summary>
    private string? EnvironmentHint
    {
        get
        {
            IReadOnlyList<string>? files = EnvironmentFiles;

            return files is null
                ? null
                : Text["KubeconfigSettings_Environment_Hint", string.Join(", ", files)].Value;
        }
    }

    /// <summary>The files the environment merges, in order, or <c>null</c> when none are known.</summary>
    private IReadOnlyList<string>? EnvironmentFiles
    {
        get
        {
            IReadOnlyList<ZenvoMex.Contracts.Clusters.KubeconfigFile>? chosen = _described?.Environment;

            // An empty list is treated like none, so neither the hint nor the data-files attribute
            // is shown for it.
            return chosen is { Count: > 0 }
                ? [.. chosen.Select(static file => file.Path)]
                : null;
        }
    }

    /// <summary>
    /// Lays the paths out as the rows of the list, carrying over what the query has said of
    /// them — so a refresh does not turn the unread into files absent.
    /// </summary>
    private void LayTheFiles()
    {
        _filesOf = Kubeconfig.Files;
        _files = TableRows<KubeconfigFile>.Of(Kubeconfig.Files.Select(path =>
        {
            // Null until a query has answered, and false for a path the answer does not name, so a
            // path is flagged only once the query has positively said it was not found.
            bool? missing = _described?.Chosen.Any(f => f.Path == path && !f.Found);

            return new KubeconfigFile(path, missing == true);
        }), static (KubeconfigFile file) => file.Path);
    }

    /// <summary>The one column the list lays out.</summary>
    private IReadOnlyList<DataColumn> Columns =>
    [
        new DataColumn { Label = Text["KubeconfigSettings_File"] },
    ];

    /// <summary>The row the app has selected, so the list scrolls it into view.</summary>
    private KubeconfigFile? SelectedRow => SelectedFile is null
        ? null
        : _files.IndexOf(SelectedFile) is var index && index >= 0 ? _files[index] : null;

    /// <summary>Where the selection lies among the files, or <c>-1</c> when there is none.</summary>
    private int FileIndex => SelectedFile is null ? -1 : Kubeconfig.Files.ToList().IndexOf(SelectedFile);

    /// <summary>The selected path, or <c>null</c> when the files list names none.</summary>
    private string? Selection => FileIndex >= 0 ? SelectedFile : null;

    /// <summary>
    /// The list and its toolbar are live only while the files are the source and the host is not
    /// writing.
    /// </summary>
    private bool FilesDisabled => Busy || Kubeconfig.Source != AppKubeconfigSource.Files;

    /// <summary>
    /// Re-lays the files out when the kubeconfig arrives carrying a different list, so a second
    /// populated page — or a later state — does not see the first one's rows.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Compared by reference, not content: a new list instance always re-lays the rows, even if
        // its paths are unchanged.
        if (!ReferenceEquals(_filesOf, Kubeconfig.Files))
        {
            LayTheFiles();
        }
    }

    /// <summary>
    /// Reads the files the kubeconfig names back, so the list says which it could read. A query
    /// cancelled because the page is closing leaves the list as it is, and an answer for a list
    /// that has since changed is dropped.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        IReadOnlyList<string> files = Kubeconfig.Files;

        // Compared by content with ordinal case, so a fresh list instance holding the same paths
        // in the same order does not trigger another query; any reorder does.
        if (_describedFor is not null && _describedFor.SequenceEqual(files, StringComparer.Ordinal))
        {
            return;
        }

        // Claimed before awaiting, so renders that run while the query is in flight see the list
        // as already asked for and do not query it again.
        _describedFor = files;

        KubeconfigFileList described;

        try
        {
            described = await Dispatcher.QueryAsync(new DescribeKubeconfigFiles { Files = files }, _closing.Token);
        }
        catch (OperationCanceledException)
        {
            // Only the token from _closing is passed, so this is reached when the component is
            // being disposed; the rows stay as they were.
            return;
        }

        // The query awaited, and a later render may have claimed _describedFor for a newer list;
        // comparing by reference keeps only the answer for the list this call asked about, so an
        // older reply arriving late never overwrites a newer one.
        if (!ReferenceEquals(_describedFor, files))
        {
            return;
        }

        _described = described;
        LayTheFiles();
        StateHasChanged();
    }

    /// <summary>Stops the work in flight, so a reply does not land on a page that is gone.</summary>
    public void Dispose()
    {
        // Cancelled before disposal, so an awaiting query sees the cancellation rather than
        // touching a disposed source.
        _closing.Cancel();
        _closing.Dispose();
    }

    private Task ReadTheEnvironmentAsync() =>
        KubeconfigChanged.InvokeAsync(Kubeconfig with { Source = AppKubeconfigSource.Environment });

    private Task ReadTheFilesAsync() =>
        KubeconfigChanged.InvokeAsync(Kubeconfig with { Source = AppKubeconfigSource.Files });

    private Task SelectFile(KubeconfigFile? file) => SelectedFileChanged.InvokeAsync(file?.Path);

    /// <summary>
    /// Asks the window for a kubeconfig to open and appends it. The selection follows the
    /// file, so the list scrolls it into view rather than leaving the one just added under cover.
    /// </summary>
    private async Task AddFileAsync()
    {
        // Repeats the button's guard, so the demo never opens the picker even if the click reaches
        // here.
        if (UnavailableInTheDemo is not null)
        {
            return;
        }

        string? path = await Dispatcher.QueryAsync(
            new PickFileToOpen(Array.Empty<FileKind>()), _closing.Token);

        // A cancelled picker, or one returning only whitespace, adds nothing and leaves the
        // selection as it is.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // The list changes first, then the selection, so the selection names a path already in the
        // list the host holds.
        await KubeconfigChanged.InvokeAsync(Kubeconfig.Adding(path));
        await SelectedFileChanged.InvokeAsync(path);
    }

    private async Task RemoveFileAsync()
    {
        // Selection is null when the selected path is not among the files, so a stale selection
        // removes nothing.
        string? path = Selection;

        if (path is not null)
        {
            await KubeconfigChanged.InvokeAsync(Kubeconfig.Removing(path));
            // The removed path no longer names a row, so the selection is cleared rather than left
            // pointing at nothing.
            await SelectedFileChanged.InvokeAsync(null);
        }
    }

    private Task MoveFileUpAsync() => Selection is { } path
        ? KubeconfigChanged.InvokeAsync(Kubeconfig.MovingUp(path))
        : Task.CompletedTask;

    private Task MoveFileDownAsync() => Selection is { } path
        ? KubeconfigChanged.InvokeAsync(Kubeconfig.MovingDown(path))
        : Task.CompletedTask;
}
