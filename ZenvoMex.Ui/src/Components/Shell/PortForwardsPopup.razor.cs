/*
 * Each forward in Forwards becomes one popup line keyed by KeyOf. When the Popup reports a click
 * or an action, that key is looked up again in the current Forwards, so a line whose forward has
 * since left the list does nothing. Clicks and every action other than stop raise OnOpen, stop
 * raises OnStop, and closing raises OnDismiss.
 */
namespace ZenvoMex.Ui.Components.Shell;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZenvoMex.Contracts.Forwarding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Components.Overlays;

// The live list of active port forwards — one line per forward (kind, name, remote to local port,
// connection count), each clicked or opened through its Open action, or stopped.
public sealed class PortForwardsPopup : ComponentBase
{
    /// <summary>
    /// These are the action keys the Popup returns in PopupActionChoice.Action; ActAsync checks
    /// only for TheStop, so any other key counts as Open.
    /// </summary>
    private const string TheOpening = "open";
    private const string TheStop = "stop";

    [Parameter, EditorRequired]
    public required PopupOrigin Origin { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<ActivePortForward> Forwards { get; set; }

    // Raised by a line's Open action and by the line's own click.
    [Parameter]
    public EventCallback<ActivePortForward> OnOpen { get; set; }

    [Parameter]
    public EventCallback<ActivePortForward> OnStop { get; set; }

    [Parameter]
    public EventCallback OnDismiss { get; set; }

    [Inject]
    private IStringLocalizer<PortForwardsPopup> Text { get; set; } = default!;

    /// <summary>
    /// Rebuilt on every access, so each render shows the current Forwards. Ports use the invariant
    /// culture, so 8080 never gains a group separator, while the connection count uses N0 in the
    /// current culture. A count of exactly 1 picks the singular text; every other count, 0
    /// included, picks the plural.
    /// </summary>
    private IReadOnlyList<PopupCell> Cells =>
    [
        .. Forwards.Select(forward => new PopupLine
        {
            Key = KeyOf(forward),
            Label = Text["PortForwardsPopup_Line", KindOf(forward), forward.Name, forward.RemotePort.ToString(CultureInfo.InvariantCulture), forward.LocalPort.ToString(CultureInfo.InvariantCulture)],
            Hint = forward.Connections == 1 ? Text["PortForwardsPopup_Connection"] : Text["PortForwardsPopup_Connections", forward.Connections.ToString("N0", CultureInfo.CurrentCulture)],
            Actions =
            [
                new PopupLineAction { Key = TheOpening, Icon = "general/externalLink", Label = Text["PortForwardsPopup_Open"] },
                new PopupLineAction { Key = TheStop, Icon = "run/stop", Label = Text["PortForwardsPopup_Stop"] },
            ],
        }),
    ];

    private string KindOf(ActivePortForward forward) =>
        forward.Kind == ForwardTargetKind.Service
            ? Text["PortForwardsPopup_Service"]
            : Text["PortForwardsPopup_Pod"];

    /// <summary>
    /// Cells and ForwardOf both build keys through this, so a format change here affects both sides
    /// together.
    /// </summary>
    private static string KeyOf(ActivePortForward forward) => forward.Id.ToString("N", CultureInfo.InvariantCulture);

    private Task ChooseAsync(string key)
    {
        return ForwardOf(key) is { } forward ? OnOpen.InvokeAsync(forward) : Task.CompletedTask;
    }

    private Task ActAsync(PopupActionChoice choice)
    {
        // A stale key, one whose forward is no longer in Forwards, returns a completed task and
        // raises nothing.
        return ForwardOf(choice.Line) is { } forward
            ? choice.Action == TheStop ? OnStop.InvokeAsync(forward) : OnOpen.InvokeAsync(forward)
            : Task.CompletedTask;
    }

    /// <summary>
    /// A linear scan; if two forwards share a key, the first one wins.
    /// </summary>
    private ActivePortForward? ForwardOf(string key) => Forwards.FirstOrDefault(forward => KeyOf(forward) == key);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, "Cells", Cells);
        builder.AddComponentParameter(2, "Label", (string)Text["PortForwardsPopup_Label"]);
        builder.AddComponentParameter(3, "Width", "var(--space-port-forwards)");
        builder.AddComponentParameter(4, "Origin", Origin);
        builder.AddComponentParameter(5, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseAsync));
        builder.AddComponentParameter(6, "OnAction", EventCallback.Factory.Create<PopupActionChoice>(this, ActAsync));
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, OnDismiss));
        builder.CloseComponent();
    }
}
