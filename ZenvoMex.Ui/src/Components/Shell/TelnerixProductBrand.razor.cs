/*
 * Follows the same lifecycle as TelnerixMenu. The version is read once during initialization under
 * a token that Dispose cancels, so the brand renders first with a null version and again after the
 * read completes. The name comes from the App resources on each render.
 */
namespace ZenvoMex.Ui.Components.Shell;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Ui.Components.Brand;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

// Wraps the Jalronor ProductBrand with the Telnerix brand as its product identity, its running
// build version read on initialization.
public sealed class TelnerixProductBrand : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _gone = new();

    private string? _version;

    [Inject]
    private VersionRunning Version { get; set; } = default!;

    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = default!;

    private string ProductName => AppText["App_ProductName"];

    /// <summary>
    /// Cancel comes before Dispose so that a pending read sees the cancellation.
    /// </summary>
    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// A read cancelled by disposal during initialization is swallowed and leaves _version null.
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
        builder.OpenComponent<ProductBrand>(0);
        builder.AddComponentParameter(1, "Name", ProductName);
        builder.AddComponentParameter(2, "Logo", "_content/ZenvoMex.Ui/brand/telnerix.png");
        builder.AddComponentParameter(3, "Version", _version);
        builder.CloseComponent();
    }
}
