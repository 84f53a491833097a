using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>A sub-list of product-owned confirmation switches: every skippable confirmation the product registered
/// gets a checkbox here, checked while the user still wants to be asked.</summary>
public sealed class ConfirmationsPage : ComponentBase
{
    /// <summary>The overrides the user has made — one entry per confirmation they've clicked at least once. Missing
    /// entries fall back to <see cref="DesktopConfirmations.ShouldAsk" />. See <see cref="AskedChanged" />.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyDictionary<string, bool> Asked { get; set; }

    /// <summary>Fires when the user checks or unchecks a switch, carrying the confirmation and its new state.</summary>
    [Parameter]
    public EventCallback<ConfirmationAsked> AskedChanged { get; set; }

    /// <summary>Disables every switch while bound settings are being saved.</summary>
    [Parameter]
    public bool Busy { get; set; }

    [Inject] private DesktopConfirmations Confirmations { get; set; } = null!;
    [Inject] private IStringLocalizerFactory Localizers { get; set; } = null!;

    /// <summary>
    /// A stored override always wins, even when it matches the default; only a confirmation the
    /// user never touched follows DesktopConfirmations.ShouldAsk, so the box shows the live default
    /// until the first click.
    /// </summary>
    private bool IsAsked(SkippableConfirmation confirmation)
        => Asked.TryGetValue(confirmation.Confirmation.Key, out var asked)
            ? asked
            : Confirmations.ShouldAsk(confirmation.Confirmation);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "confirmations-page");

        // Every checkbox shares sequence numbers 2 to 6, so the diff matches switches by position;
        // the list order from Skippable must stay stable between renders or a switch can take over
        // another's state.
        foreach (var confirmation in Confirmations.Skippable)
        {
            builder.OpenComponent<Checkbox>(2);
            builder.AddComponentParameter(3, nameof(Checkbox.Label), ConfirmationLabels.LabelOf(Localizers, confirmation));
            builder.AddComponentParameter(4, nameof(Checkbox.Checked), IsAsked(confirmation));
            // The confirmation is captured per iteration, so each callback reports its own key;
            // the parent must write the new value back into Asked, since this component keeps no
            // state of its own.
            builder.AddComponentParameter(5, nameof(Checkbox.CheckedChanged),
                EventCallback.Factory.Create<bool>(
                    this,
                    asked => AskedChanged.InvokeAsync(
                        new ConfirmationAsked { Confirmation = confirmation.Confirmation, Asked = asked })));
            // Busy is applied to all switches at once, so no second change can start while a save
            // from an earlier one is still running.
            builder.AddComponentParameter(6, nameof(Checkbox.Disabled), Busy);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
