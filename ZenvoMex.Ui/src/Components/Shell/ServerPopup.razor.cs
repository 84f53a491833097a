/*
 * Server, Version and Platform always fill the first three header rows. The build date follows
 * only when one is given, then a separator and a single choosable line. Choosing that line raises
 * OnOpenNodes, and closing the popup raises OnDismiss.
 */
namespace ZenvoMex.Ui.Components.Shell;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Components.Overlays;

// The API server's own identity (address, Kubernetes version, platform, build date) shown
// transiently, with a line that opens the nodes.
public sealed class ServerPopup : ComponentBase
{
    private const string TheNodes = "nodes";

    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    [Parameter, EditorRequired]
    public required string Server { get; set; }

    [Parameter, EditorRequired]
    public required string Version { get; set; }

    [Parameter, EditorRequired]
    public required string Platform { get; set; }

    [Parameter]
    public DateTimeOffset? BuildDate { get; set; }

    [Parameter]
    public EventCallback OnOpenNodes { get; set; }

    [Parameter]
    public EventCallback OnDismiss { get; set; }

    [Inject]
    private IStringLocalizer<ServerPopup> Text { get; set; } = default!;

    /// <summary>
    /// Recomputed on each render. A missing BuildDate spreads an empty array, so the build row is
    /// left out rather than shown with a blank hint. A present date is converted to local time and
    /// formatted with "g", the current culture's short date plus short time.
    /// </summary>
    private IReadOnlyList<PopupCell> Cells =>
    [
        new PopupHeader { Text = Text["ServerPopup_Server"], Hint = Server },
        new PopupHeader { Text = Text["ServerPopup_Version"], Hint = Version },
        new PopupHeader { Text = Text["ServerPopup_Platform"], Hint = Platform },
        .. BuildDate is { } buildDate
            ? new PopupCell[] { new PopupHeader { Text = Text["ServerPopup_Build"], Hint = buildDate.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) } }
            : [],
        new PopupSeparator(),
        new PopupLine { Key = TheNodes, Label = Text["ServerPopup_OpenNodes"] },
    ];

    private Task ChooseAsync(string key)
    {
        // Only the nodes key acts; any other key the Popup reports is ignored.
        return key == TheNodes ? OnOpenNodes.InvokeAsync() : Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, "Cells", Cells);
        builder.AddComponentParameter(2, "Label", (string)Text["ServerPopup_Label"]);
        builder.AddComponentParameter(3, "Origin", Origin);
        builder.AddComponentParameter(4, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseAsync));
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, OnDismiss));
        builder.CloseComponent();
    }
}
