/*
 * The version is read once in OnInitializedAsync with a token that Dispose cancels. Until the read
 * finishes, the menu renders with a null version, and the component renders again once the awaited
 * read completes.
 */
namespace ZenvoMex.Ui.Components.Shell;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

// Wraps the Jalronor SettingsMenu with the Telnerix brand as its product identity, its running
// build version read on initialization.
public sealed class TelnerixMenu : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _gone = new();

    private string? _version;

    [Inject]
    private VersionRunning Version { get; set; } = default!;

    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = default!;

    /// <summary>
    /// Looked up from the App resources on each render, under the same key TelnerixProductBrand
    /// uses.
    /// </summary>
    private string ProductName => AppText["App_ProductName"];

    /// <summary>
    /// Cancels before disposing so that a read still awaiting the token is stopped first.
    /// </summary>
    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// Cancellation is swallowed so that disposing the component mid-read ends quietly; _version
    /// then stays null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _version = await Version.ReadAsync(_gone.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsMenu>(0);
        builder.AddComponentParameter(1, "Product", ProductName);
        builder.AddComponentParameter(2, "Logo", "_content/ZenvoMex.Ui/brand/telnerix.png");
        builder.AddComponentParameter(3, "Version", _version);
        builder.AddComponentParameter(4, "Notices", ZenvoMex.Application.About.ThirdPartyNotices.All);
        builder.CloseComponent();
    }
}
