using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Ui.Screens.Account;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>The header account control — the signed-in person's name or the non-commercial notice, opening a plain
/// <see cref="Popup" /> menu (manage / sign out for a commercial account, sign in / pricing for non-commercial use,
/// deactivate for an offline license). In the demo host the menu lines are shown as unavailable.</summary>
public sealed class AccountMenu : ComponentBase
{
    private const string Manage = "manage";
    private const string SignOut = "sign-out";
    private const string SignIn = "sign-in";
    private const string Pricing = "pricing";
    private const string Deactivate = "deactivate";

    /// <summary>
    /// Shared by every instance so each menu gets its own anchor id; Interlocked keeps two menus
    /// created at once from drawing the same number.
    /// </summary>
    private static int _menus;

    /// <summary>
    /// The popup is placed beside the element with this id, so two menus on one page must never
    /// share it.
    /// </summary>
    private readonly string _anchor = $"account-menu-{Interlocked.Increment(ref _menus)}";

    private bool _open;
    private bool _confirming;
    private bool _deactivating;
    private bool _focusTheDropdown;
    private HeaderDropdown? _dropdown;

    /// <summary>True in a dark header — forwarded to the dropdown.</summary>
    [Parameter]
    public bool Light { get; set; }

    /// <summary>Fires when the user picks sign-out from the menu, once the account has signed out.</summary>
    [Parameter]
    public EventCallback OnSignOut { get; set; }

    /// <summary>Fires when a non-commercial user picks sign-in from the menu, once the declaration is withdrawn.</summary>
    [Parameter]
    public EventCallback OnLeaveNonCommercial { get; set; }

    /// <summary>The cascading account gate, told once the offline license is deactivated. Null where no gate is
    /// cascading.</summary>
    [CascadingParameter]
    private AccountGate? Gate { get; set; }

    [Inject] private Jalronor.Sdk.ApiClient.ProductAccess.ProductAccess Account { get; set; } = null!;
    [Inject] private IOptions<ProductAccessOptions> Options { get; set; } = null!;
    [Inject] private JalronorSite Site { get; set; } = null!;
    [Inject] private IStringLocalizer<AccountMenu> Text { get; set; } = null!;
    [Inject] private DesktopHostKind Host { get; set; }

    /// <summary>The hint the menu lines carry in the demo host, or null elsewhere.</summary>
    private string? UnavailableInTheDemo =>
        Host == DesktopHostKind.Demo ? Text["AccountMenu_UnavailableInTheDemo"].Value : null;

    /// <summary>
    /// A signed-in non-commercial user still sees their name; only the anonymous non-commercial
    /// case shows the plan notice instead.
    /// </summary>
    private string Label =>
        Account.Person is null && Account.IsNonCommercial
            ? Text["AccountMenu_Plan_NonCommercial"]
            : Account.Name;

    private IReadOnlyList<PopupCell> Cells
    {
        get
        {
            var nonCommercial = Account.IsNonCommercial;
            var person = Account.Person;

            // The offline check comes first, so an offline license shows only deactivate whatever
            // its plan or sign-in state.
            if (Account.OfflineKey)
            {
                return
                [
                    Header,
                    .. OfflineUntil,
                    Line(Deactivate, Text["AccountMenu_Deactivate"]),
                ];
            }

            // Order matters: the anonymous case must be tested before the signed-in non-commercial
            // case, which has no person check of its own.
            if (nonCommercial && person is null)
            {
                return [Header, Line(SignIn, Text["AccountMenu_SignIn"]), Line(Pricing, Text["AccountMenu_Pricing"])];
            }

            if (nonCommercial)
            {
                return [Header, Line(Pricing, Text["AccountMenu_Pricing"]), Line(SignOut, Text["AccountMenu_SignOut"])];
            }

            return [Header, Line(Manage, Text["AccountMenu_Manage"]), Line(SignOut, Text["AccountMenu_SignOut"])];
        }
    }

    private PopupHeader Header => new()
    {
        Text = PlanName is { } name ? Text["AccountMenu_Plan", name] : Text["AccountMenu_NoPlan"],
    };

    /// <summary>The license caption drawn above an offline account's actions — the expiry date in the local time zone,
    /// formatted in the current culture. Empty when the license carries no expiry.</summary>
    private IReadOnlyList<PopupCell> OfflineUntil =>
        Account.LicenseExpiresOn is not { } until
            ? []
            : [new PopupHeader { Text = Text["AccountMenu_OfflineUntil", until.ToLocalTime().ToString("d")] }];

    /// <summary>
    /// A cascading gate's product wins over the configured one, but PlanName below always uses the
    /// configured product when matching plan ids.
    /// </summary>
    private string Product => Gate?.Product ?? Options.Value.Product;

    /// <summary>The dim caption for the current plan — shared plan ids get localized names, since the token carries
    /// only machine ids.</summary>
    private string? PlanName
    {
        get
        {
            if (Account.IsNonCommercial)
            {
                return Text["AccountMenu_Plan_NonCommercial"];
            }

            var product = Options.Value.Product;
            // Product-specific ids are matched by prefix, so for product "x" the id
            // "x.commercial_individuals" gets a localized name; "x.non_commercial" yields null and
            // the header falls back to the no-plan text; any other id is shown as is.
            return Account.PlanId switch
            {
                "pack.individuals" => Text["AccountMenu_Plan_PackIndividuals"],
                "pack.organizations" => Text["AccountMenu_Plan_PackOrganizations"],
                { } id when id == product + ".commercial_individuals" => Text["AccountMenu_Plan_CommercialIndividuals"],
                { } id when id == product + ".commercial_organizations" => Text["AccountMenu_Plan_CommercialOrganizations"],
                { } id when id == product + ".non_commercial" => null,
                var id => id,
            };
        }
    }

    /// <summary>
    /// In the demo host every line carries the unavailable hint, including deactivate.
    /// </summary>
    private PopupLine Line(string key, string label) => new() { Key = key, Label = label, Unavailable = UnavailableInTheDemo };

    private void Toggle() => _open = !_open;

    private Task ChooseAsync(string chosen)
    {
        // The popup closes before the action runs, so a navigation or dialog never opens on top of
        // a still-open menu.
        _open = false;
        return chosen switch
        {
            Manage => Site.SubscriptionAsync(CancellationToken.None),
            Pricing => Site.PricingAsync(CancellationToken.None),
            SignOut => SignOutAsync(),
            SignIn => LeaveNonCommercialAsync(),
            Deactivate => Confirm(),
            _ => Task.CompletedTask,
        };
    }

    /// <summary>Signs out through the account, which tells the gate; then the host hears of it.</summary>
    private async Task SignOutAsync()
    {
        await Account.SignOutAsync(CancellationToken.None);
        await OnSignOut.InvokeAsync();
    }

    /// <summary>Withdraws the non-commercial declaration, so the gate asks for a sign-in; then the host hears of it.</summary>
    private async Task LeaveNonCommercialAsync()
    {
        await Account.LeaveNonCommercialAsync(CancellationToken.None);
        await OnLeaveNonCommercial.InvokeAsync();
    }

    /// <summary>Puts the keyboard focus back on the dropdown once the confirmation dialog has been cancelled.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Cleared before the await so a render triggered during focusing does not focus a second
        // time.
        if (_focusTheDropdown && _dropdown is not null)
        {
            _focusTheDropdown = false;
            await _dropdown.FocusAsync();
        }
    }

    private Task Confirm()
    {
        _confirming = true;
        return Task.CompletedTask;
    }

    private Task CancelAsync()
    {
        // Cancel is ignored while deactivation runs, so the dialog cannot vanish with the request
        // still in flight.
        if (_deactivating)
        {
            return Task.CompletedTask;
        }

        _confirming = false;

        // The dialog is gone — put focus back on the dropdown once this render lands
        _focusTheDropdown = true;
        return Task.CompletedTask;
    }

    private async Task DeactivateAsync()
    {
        // Guards against a second click starting another deactivation while the first is awaiting.
        if (_deactivating)
        {
            return;
        }

        _deactivating = true;

        try
        {
            await Account.DeactivateOfflineAsync(CancellationToken.None);
        }
        finally
        {
            _deactivating = false;
            _confirming = false;
        }

        // The gate is told only after a successful deactivation and after the dialog state is
        // reset.
        if (Gate is not null)
        {
            await Gate.DeactivatedAsync();
        }
    }

    private void Close() => _open = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "account-menu");

        builder.OpenComponent<HeaderDropdown>(2);
        builder.AddComponentParameter(3, nameof(HeaderDropdown.Id), _anchor);
        builder.AddComponentParameter(4, nameof(HeaderDropdown.Label), Label);
        builder.AddComponentParameter(5, nameof(HeaderDropdown.Light), Light);
        builder.AddComponentParameter(6, nameof(HeaderDropdown.Expanded), _open);
        builder.AddComponentParameter(7, nameof(HeaderDropdown.OnClick), EventCallback.Factory.Create(this, Toggle));
        // The reference is needed to move focus back after the confirmation is cancelled.
        builder.AddComponentReferenceCapture(8, __value => _dropdown = (HeaderDropdown)__value);
        builder.CloseComponent();

        if (_open)
        {
            builder.OpenComponent<Popup>(9);
            builder.AddComponentParameter(10, nameof(Popup.Cells), Cells);
            builder.AddComponentParameter(11, nameof(Popup.Label), Text["AccountMenu_Label"].Value);
            builder.AddComponentParameter(12, nameof(Popup.Origin), PopupOrigin.Beside(_anchor));
            builder.AddComponentParameter(13, nameof(Popup.OnChoose), EventCallback.Factory.Create<string>(this, ChooseAsync));
            builder.AddComponentParameter(14, nameof(Popup.OnClose), EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();
        }

        if (_confirming)
        {
            builder.OpenComponent<Alert>(15);
            builder.AddComponentParameter(16, nameof(Alert.Kind), AlertKind.Question);
            builder.AddComponentParameter(17, nameof(Alert.Title), Text["AccountMenu_Deactivate_Title"].Value);
            builder.AddComponentParameter(18, nameof(Alert.Text), Text["AccountMenu_Deactivate_Text", Product].Value);
            // Escape or outside-dismiss goes through the same guarded cancel as the cancel button.
            builder.AddComponentParameter(19, nameof(Alert.OnCancel), EventCallback.Factory.Create(this, CancelAsync));
            builder.AddAttribute(20, nameof(Alert.Buttons), (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<Button>(21);
                builder2.AddComponentParameter(22, nameof(Button.Label), Text["AccountMenu_Deactivate_Cancel"].Value);
                builder2.AddComponentParameter(23, nameof(Button.Disabled), _deactivating);
                builder2.AddComponentParameter(24, nameof(Button.OnClick), EventCallback.Factory.Create(this, CancelAsync));
                builder2.CloseComponent();
                builder2.AddMarkupContent(25, "\n                ");
                builder2.OpenComponent<Button>(26);
                builder2.AddComponentParameter(27, nameof(Button.Label), Text["AccountMenu_Deactivate_Confirm"].Value);
                builder2.AddComponentParameter(28, nameof(Button.Variant), ButtonVariant.Primary);
                builder2.AddComponentParameter(29, nameof(Button.Disabled), _deactivating);
                builder2.AddComponentParameter(30, nameof(Button.Busy), _deactivating);
                builder2.AddComponentParameter(31, nameof(Button.OnClick), EventCallback.Factory.Create(this, DeactivateAsync));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
