using System;
using System.Threading.Tasks;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace ZenvoMex.Ui.Components.Overlays;

/// <summary>Asks for the replica range a workload is autoscaled within. Name is the workload; Least and Most are its
/// current bounds, the text the two fields open with. OnScale carries the floor and the ceiling the operator asked for.
/// A rejection reads back into Refusal.</summary>
public sealed partial class AutoscalerDialog : ComponentBase
{
    // One id per field, tying its label to its input.
    private readonly string _leastId = $"autoscaler-least-{Guid.NewGuid():N}";
    private readonly string _mostId = $"autoscaler-most-{Guid.NewGuid():N}";
    private string _least = string.Empty;
    private string _most = string.Empty;
    private bool _typedSinceTheRefusal;
    // The last refusal seen, so a new one shows again even after typing.
    private string? _refusal;
    /// <summary>The workload being autoscaled.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }
    /// <summary>Its current floor, the text the first field opens with.</summary>
    [Parameter] public int Least { get; set; }
    /// <summary>Its current ceiling, the text the second field opens with.</summary>
    [Parameter] public int Most { get; set; }
    /// <summary>Disables the fields and shows the dialog busy while a request is in flight.</summary>
    [Parameter] public bool Sending { get; set; }
    /// <summary>Why the request was turned down, already a translated sentence, shown until the operator types again.</summary>
    [Parameter] public string? Refusal { get; set; }
    /// <summary>Fires with the floor and the ceiling the operator asked for.</summary>
    [Parameter] public EventCallback<(int Least, int Most)> OnScale { get; set; }
    /// <summary>Dismisses without changing anything.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }
    [Inject] private IStringLocalizer<AutoscalerDialog> Text { get; set; } = default!;
    [Inject] private HelpTopics Topics { get; set; } = default!;
    // What is wrong with the typed bounds, checked locally.
    private AutoscalerBoundsFault Fault => WorkloadViews.BoundsFaultOf(_least, _most);
    // Hidden once the operator has typed since the refusal arrived.
    private string? ShownRefusal => _typedSinceTheRefusal ? null : Refusal;
    /// <summary>
    /// A local fault takes precedence over the server refusal, and the refusal is shown only under
    /// the floor field.
    /// </summary>
    private string? LeastError => LeastFault?.Value ?? ShownRefusal;

    // The first fault that applies wins.
    private LocalizedString? LeastFault
        => Fault.HasFlag(AutoscalerBoundsFault.LeastNotWhole) ? Text["AutoscalerDialog_Invalid"]
           : Fault.HasFlag(AutoscalerBoundsFault.LeastTooSmall) ? Text["AutoscalerDialog_LeastBelowOne"]
           : Fault.HasFlag(AutoscalerBoundsFault.LeastAboveMost) ? Text["AutoscalerDialog_LeastAboveMost"]
           : null;
    /// <summary>
    /// The ceiling carries no refusal; LeastAboveMost is reported under both fields.
    /// </summary>
    private string? MostError => MostFault?.Value;
    private LocalizedString? MostFault
        => Fault.HasFlag(AutoscalerBoundsFault.MostNotWhole) ? Text["AutoscalerDialog_Invalid"]
           : Fault.HasFlag(AutoscalerBoundsFault.LeastAboveMost) ? Text["AutoscalerDialog_LeastAboveMost"]
           : null;
    /// <summary>
    /// Compares parsed values, so "03" against a current floor of 3 counts as unchanged.
    /// </summary>
    private bool Unchanged
        => WorkloadViews.ReplicasOf(_least) == Least && WorkloadViews.ReplicasOf(_most) == Most;
    /// <summary>
    /// Confirm stays off while a request is in flight, when nothing changed, or when any local
    /// fault is set.
    /// </summary>
    private bool Unavailable => Sending || Unchanged || Fault != AutoscalerBoundsFault.None;

    protected override void OnInitialized()
    {
        // Invariant culture keeps the opening text parseable regardless of the machine's number
        // format.
        _least = Least.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _most = Most.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected override void OnParametersSet()
    {
        // Ordinal comparison of the text, so a refusal that merely rerenders does not unhide
        // itself once the operator has typed.
        if (!string.Equals(_refusal, Refusal, StringComparison.Ordinal))
        {
            _refusal = Refusal;
            _typedSinceTheRefusal = false;
        }
    }

    /// <summary>
    /// Any keystroke hides the shown refusal until a new one arrives.
    /// </summary>
    private void TypeTheLeast(string text) { _least = text; _typedSinceTheRefusal = true; }
    private void TypeTheMost(string text) { _most = text; _typedSinceTheRefusal = true; }

    // Enter in either field confirms, as the button would.
    private Task KeyAsync(KeyboardEventArgs key) => key.Key == "Enter" ? ScaleAsync() : Task.CompletedTask;

    private async Task ScaleAsync()
    {
        // Guards the Enter path as well as the button, since a keypress reaches here even while
        // the button is disabled. ReplicasOf returning null on either field also stops it, so
        // OnScale never fires with a half-parsed range.
        if (Unavailable || WorkloadViews.ReplicasOf(_least) is not { } least || WorkloadViews.ReplicasOf(_most) is not { } most) { return; }
        // Clearing _refusal makes the next Refusal that arrives count as new in OnParametersSet,
        // even if it repeats the last sentence word for word.
        _typedSinceTheRefusal = false;
        _refusal = null;
        await OnScale.InvokeAsync((least, most));
    }
}
