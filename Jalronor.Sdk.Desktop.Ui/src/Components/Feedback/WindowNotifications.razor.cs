using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

/// <summary>
/// The desktop window's notification host. Shows the window centre's notifications together with the update offer, and shows
/// a mandatory update as an alert in place of the offer's notification.
/// </summary>
public sealed class WindowNotifications : ComponentBase, IDisposable
{
    /// <summary>The offer's key among the shown notifications.</summary>
    private const string Update = "desktop-update";

    /// <summary>The version whose notes are open in the dialog; cleared once the <see cref="DesktopUpdateOffer" /> has moved past it.</summary>
    private string? _notesOf;

    /// <summary>Whether the offer's notification is expanded.</summary>
    private bool _offerExpanded;

    /// <summary>The product's name, for the update offer and the alert.</summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>Lifts the stack above the window's status bar; see <see cref="NotificationStack.AboveStatusBar" />.</summary>
    [Parameter] public bool AboveStatusBar { get; set; }

    /// <summary>Where focus goes with no notification left; see <see cref="NotificationStack.FocusFallback" />.</summary>
    [Parameter] public string? FocusFallback { get; set; }

    /// <summary>Shows and dismisses the centre's notifications.</summary>
    [Inject] private WindowNotificationCentre Centre { get; set; } = null!;

    /// <summary>The update offer the window shows and applies.</summary>
    [Inject] private DesktopUpdateOffer Offer { get; set; } = null!;

    /// <summary>This component's text.</summary>
    [Inject] private IStringLocalizer<WindowNotifications> Text { get; set; } = null!;

    /// <summary>The notifications the stack shows: the centre's, with the offer last while one is offered and not mandatory.</summary>
    private IReadOnlyList<NotificationItem> Shown
    {
        get
        {
            var offered = Offer.Offered;
            // While the update is mandatory, the alert stands in for the offer, so the offer is
            // left out of the stack rather than shown twice.
            return offered is null || Demanded is not null
                ? Centre.Items
                : [.. Centre.Items, ItemOf(offered)];
        }
    }

    /// <summary>The running version and the offered update, while the offered update is mandatory.</summary>
    private (string? Current, OfferedDesktopUpdate? Offered)? Demanded
    {
        get
        {
            var offer = Offer;
            var offered = offer?.Offered;
            // A mandatory offer counts as demanded only when the running version is known. Without
            // it, the offer falls back to an ordinary notification.
            return offered?.Mandatory == true && offer!.CurrentVersion is { } current
                ? (current, offered)
                : null;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribing mirrors OnInitialized. Otherwise the injected centre and offer keep this
        // component alive and redraw it after disposal.
        Centre.Changed -= Redraw;
        Offer.Changed -= Redraw;
    }

    /// <inheritdoc />
    protected sealed override void OnInitialized()
    {
        Centre.Changed += Redraw;
        Offer.Changed += Redraw;

        // Start runs after both subscriptions, so a change raised during start-up still triggers a
        // redraw.
        Offer.Start();
    }

    /// <summary>The offer as a notification, with a button that applies it and a link to its release notes when it has any.</summary>
    private NotificationItem ItemOf(OfferedDesktopUpdate offered) => new()
    {
        Key = Update,
        Kind = NotificationKind.Info,
        Title = Text["WindowNotifications_UpdateAvailable", Product, offered.Update.Version],
        Error = offered.Failed ? Text["WindowNotifications_DownloadFailed"].Value : null,
        Action = new NotificationAction
        {
            Label = LabelOf(offered),
            Disabled = offered.Downloading,
            OnClick = EventCallback.Factory.Create(this, ApplyAsync)
        },
        Links = offered.Notes is null
            ? []
            : [new NotificationLink
                {
                    // The link records the version as it was when the item was built. Redraw
                    // compares it against the current offer.
                    Label = Text["WindowNotifications_WhatsNew"],
                    OnClick = EventCallback.Factory.Create(
                        this, () => _notesOf = offered.Update.Version)
                }],
        Expanded = _offerExpanded
    };

    /// <summary>What the offer's button says, whichever state it is in.</summary>
    private string LabelOf(OfferedDesktopUpdate? offered) => offered switch
    {
        { Downloading: true } => Text["WindowNotifications_Downloading", offered.Progress],
        { Update.Mode: DesktopUpdateMode.Installer } => Text["WindowNotifications_Download"],
        _ => Text["WindowNotifications_UpdateAndRestart"]
    };

    /// <summary>Applies the offered update.</summary>
    private Task ApplyAsync() => Offer.ApplyAsync(CancellationToken.None);

    /// <summary>Closes the release notes dialog.</summary>
    private void CloseNotes() => _notesOf = null;

    /// <summary>The offer answers its close through the offer itself, the rest through the centre.</summary>
    private void Close(string key)
    {
        // The key "desktop-update" is reserved. A centre notification with the same key would be
        // routed to the offer instead of the centre.
        if (key == Update) Offer.Dismiss();
        else Centre.Close(key);
    }

    /// <summary>The offer keeps its own state; the rest go to the centre.</summary>
    private void Expand(NotificationExpansion expansion)
    {
        // The offer's expansion lives only in this component and is read back by ItemOf on each
        // render. A new component instance starts it collapsed.
        if (expansion.Key == Update) _offerExpanded = expansion.Expanded;
        else Centre.Expand(expansion.Key, expansion.Expanded);
    }

    /// <summary>Re-renders on a change of the centre or the offer, closing notes of a version no longer offered.</summary>
    private void Redraw() => InvokeAsync(() =>
    {
        // Notes stay open only while the offer still carries the same version. A dismissed offer
        // or a newer version closes the dialog, so it never shows notes for an update that can no
        // longer be applied.
        if (_notesOf is not null && Offer.Offered?.Update.Version != _notesOf)
            _notesOf = null;

        StateHasChanged();
    });

    /// <inheritdoc cref="ComponentBase.BuildRenderTree(RenderTreeBuilder)" />
    protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals so the render-tree diff can match frames between
        // renders. Keep them constant and unique rather than computed.
        builder.OpenComponent<NotificationStack>(0);
        builder.AddComponentParameter(1, nameof(NotificationStack.Items), Shown);
        builder.AddComponentParameter(2, nameof(NotificationStack.OnClose), EventCallback.Factory.Create<string>(this, Close));
        builder.AddComponentParameter(3, nameof(NotificationStack.ExpandedChanged), EventCallback.Factory.Create<NotificationExpansion>(this, Expand));
        builder.AddComponentParameter(4, nameof(NotificationStack.AboveStatusBar), AboveStatusBar);
        builder.AddComponentParameter(5, nameof(NotificationStack.FocusFallback), FocusFallback);
        builder.CloseComponent();

        // A mandatory update shows as an alert instead of the offer's notification until it is applied.
        if (Demanded is { } demand)
        {
            builder.OpenComponent<MandatoryUpdateAlert>(6);
            builder.AddComponentParameter(7, nameof(MandatoryUpdateAlert.Product), Product);
            builder.AddComponentParameter(8, nameof(MandatoryUpdateAlert.CurrentVersion), demand.Current);
            builder.AddComponentParameter(9, nameof(MandatoryUpdateAlert.Offered), demand.Offered);
            builder.AddComponentParameter(10, nameof(MandatoryUpdateAlert.OnUpdate), EventCallback.Factory.Create(this, ApplyAsync));
            builder.CloseComponent();
        }
        else if (Offer.Offered is { Notes: { } notes } offered && offered.Update.Version == _notesOf)
        {
            builder.OpenComponent<ReleaseNotesDialog>(11);
            builder.AddComponentParameter(12, nameof(ReleaseNotesDialog.Product), Product);
            builder.AddComponentParameter(13, nameof(ReleaseNotesDialog.Version), offered.Update.Version);
            builder.AddComponentParameter(14, nameof(ReleaseNotesDialog.Notes), notes);
            builder.AddComponentParameter(15, nameof(ReleaseNotesDialog.OnClose), EventCallback.Factory.Create(this, CloseNotes));
            builder.AddAttribute(16, nameof(ReleaseNotesDialog.Action), (RenderFragment)(action =>
            {
                // The dialog's button mirrors the notification's action: same label and the same
                // disabled state while downloading.
                action.OpenComponent<Button>(17);
                action.AddComponentParameter(18, nameof(Button.Label), LabelOf(offered));
                action.AddComponentParameter(19, nameof(Button.Variant), ButtonVariant.Primary);
                action.AddComponentParameter(20, nameof(Button.Disabled), offered.Downloading);
                action.AddComponentParameter(21, nameof(Button.OnClick), EventCallback.Factory.Create(this, ApplyAsync));
                action.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
