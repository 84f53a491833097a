/*
 * Decides on initialization whether to show the confirmation at all: when DesktopConfirmations
 * says not to ask, OnConfirm fires at once with no user input. Otherwise the alert waits for an
 * answer. Confirming may first record a "do not ask again" choice, reporting a write failure
 * through OnUnsaved, and then invokes OnConfirm. _answering blocks repeated confirms and any
 * cancel once confirming has begun.
 */
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

public sealed partial class ConfirmationAlert
{
    private bool _asking;

    /// <summary>
    /// Set by the first confirm and never cleared, so later confirm or cancel clicks do nothing.
    /// </summary>
    private bool _answering;

    private bool _doNotAskAgain;

    [Parameter, EditorRequired]
    public required DesktopConfirmation Confirmation { get; set; }

    [Parameter]
    public AlertKind Kind { get; set; } = AlertKind.Warning;

    [Parameter, EditorRequired]
    public required string Title { get; set; }

    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool Wide { get; set; }

    [Parameter, EditorRequired]
    public required string ConfirmLabel { get; set; }

    [Parameter, EditorRequired]
    public required string CancelLabel { get; set; }

    [Parameter]
    public EventCallback OnConfirm { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Parameter]
    public EventCallback OnHelp { get; set; }

    [Parameter]
    public EventCallback<Exception> OnUnsaved { get; set; }

    [Inject]
    private DesktopConfirmations Confirmations { get; set; } = null!;

    /// <summary>
    /// Rebuilt on each read so Checked mirrors _doNotAskAgain; null when the confirmation cannot be
    /// skipped, so no checkbox is offered.
    /// </summary>
    private AlertCheckbox? DoNotAskAgainOption => Confirmations.CanSkip(confirmation: Confirmation)
        ? new()
        {
            Checked = _doNotAskAgain,
            CheckedChanged = EventCallback.Factory.Create<bool>(
                receiver: this,
                callback: (bool turned) => _doNotAskAgain = turned)
        }
        : null;

    protected sealed override async Task OnInitializedAsync()
    {
        _asking = Confirmations.ShouldAsk(confirmation: Confirmation);

        if (!_asking)
        {
            await OnConfirm.InvokeAsync();
        }
    }

    private async Task ConfirmAsync()
    {
        if (_answering)
        {
            return;
        }

        _answering = true;

        // The skip is recorded only when the box is ticked and the confirmation is still skippable
        // at this moment.
        if (_doNotAskAgain && Confirmations.CanSkip(confirmation: Confirmation))
        {
            // The step was done and is confirmed even though the record
            // could not be written; asking again next time is the worst
            // outcome, so tell the caller and carry on.
            try
            {
                await Confirmations.SkipAsync(confirmation: Confirmation, CancellationToken.None);
            }
            catch (Exception refusal) when (refusal is IOException or UnauthorizedAccessException)
            {
                await OnUnsaved.InvokeAsync(arg: refusal);
            }
        }

        await OnConfirm.InvokeAsync();
    }

    /// <summary>
    /// Ignored once confirming has started, so one alert never reports both answers.
    /// </summary>
    private Task CancelAsync() => _answering ? Task.CompletedTask : OnCancel.InvokeAsync();
}
