using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Identity.Contracts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Account;

/// <summary>
/// The program's front door. The whole program is replaced by either <see cref="ChildContent"/>, when the person is
/// entitled to work, or by the notice, the sign-in form or the non-commercial declaration that stands where the
/// program would. While the standing is being decided nothing is shown; after <see cref="LoaderDelay"/> a spinner
/// replaces the nothing, and stays for at least one more <see cref="LoaderDelay"/> so it never just flashes. A
/// decision that comes back sooner never shows it.
/// </summary>
public sealed partial class AccountGate : ComponentBase, IDisposable
{
    /// <summary>Past this, the decision is shown as being made.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    private ProductStanding _standing;

    private bool _loaderShown;

    private bool _busy;

    private string? _refusal;

    private string? _resent;

    /// <summary>Set while a non-commercial person is declaring; clearing it is one click back.</summary>
    private ProductStanding? _declaringFrom;

    /// <summary>Set while a person without a licence is activating one offline; clearing it is one click back.</summary>
    private bool _activatingOffline;

    /// <summary>The machine's code, while the panel is open — fetched when it opens, not before.</summary>
    private string? _machineCode;

    /// <summary>The refusal of the last activation, while the panel is open.</summary>
    private OfflineActivationRefusal? _offlineRefusal;

    /// <summary>The program's name, shown on the notices and the forms.</summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>
    /// The program's brand — the mark and the name — filling the notice's side when a notice is open.
    /// </summary>
    [Parameter, EditorRequired]
    public required RenderFragment Brand { get; set; }

    /// <summary>The program, shown once the person is entitled.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Null while there is no confirmation, so the notice renders no extra content.
    /// </summary>
    private RenderFragment? Resent => _resent is null ? null : builder => { builder.AddContent(0, _resent); };

    [Inject]
    private ProductAccess Account { get; set; } = null!;

    [Inject]
    private JalronorSite Site { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AccountGate> Text { get; set; } = null!;

    /// <summary>
    /// The non-commercial declaration takes priority over every standing. The default standing maps
    /// to "checking".
    /// </summary>
    private string StateName =>
        _declaringFrom is not null
            ? "non-commercial"
            : _standing switch
            {
                ProductStanding.SignedOut => _activatingOffline ? "offline-activation" : "signed-out",
                ProductStanding.NotEntitled => "no-plan",
                ProductStanding.Unverified => "unverified",
                ProductStanding.MachineLimitReached => "machine-limit",
                ProductStanding.Unreachable => "unreachable",
                _ => "checking",
            };

    /// <summary>
    /// Whether <see cref="ChildContent"/> is shown: when the person is entitled, or when they declared their use
    /// non-commercial.
    /// </summary>
    private bool RoutesOpen =>
        _standing is ProductStanding.Entitled or ProductStanding.NonCommercial;

    /// <summary>
    /// The held device code, while the person is signed out — reachable without signing in, since the code is the
    /// one thing the person needs to finish releasing the device.
    /// </summary>
    private string? PendingCode =>
        _standing is ProductStanding.SignedOut
            ? Account.PendingDeactivationCode
            : null;

    /// <summary>
    /// Pairs with the subscription in OnInitialized, so the service keeps no handler for a disposed
    /// gate.
    /// </summary>
    public void Dispose() => Account.SignedOut -= SignedOutAsync;

    protected override void OnInitialized()
    {
        // Subscribed for the gate's lifetime, so a sign-out that starts anywhere else also resets
        // this screen.
        Account.SignedOut += SignedOutAsync;
    }

    /// <summary>
    /// The standing is asked for once, after the first render, so the empty gate is on screen
    /// before any waiting starts. State changes made here need StateHasChanged, because nothing
    /// re-renders after this method on its own.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        var deciding = Account.StandingAsync();
        var waited = Task.Delay(LoaderDelay, Clock);

        // The decision can finish at the same moment the delay does, so the loader is shown only
        // if it is still pending; otherwise a decision that is already in would flash the spinner.
        if (await Task.WhenAny(deciding, waited) == waited && !deciding.IsCompleted)
        {
            // Once shown, the loader stays for at least one more delay, so it never just flashes.
            var waitedLonger = Task.Delay(LoaderDelay, Clock);
            _loaderShown = true;
            StateHasChanged();

            // Both must finish: a slow decision keeps the spinner up, and a quick one still waits
            // out the minimum.
            await Task.WhenAll(deciding, waitedLonger);
        }

        // On the fast path this task has already finished, so this only reads its result.
        _standing = await deciding;
        _loaderShown = false;
        StateHasChanged();
    }

    /// <summary>
    /// A refused sign-in comes back too — the client does not throw on a refusal it has words for — so the same
    /// reading applies to the answer.
    /// </summary>
    private async Task SignInAsync(SignInRequest request)
    {
        // While one request is in flight, repeated clicks are ignored.
        if (_busy)
        {
            return;
        }

        _busy = true;
        // An earlier refusal is cleared before the new attempt, so it cannot stand next to a new
        // answer.
        _refusal = null;

        try
        {
            var answer = await Account.SignInAsync(request);

            _refusal = answer.Refusal switch
            {
                null => null, // signed in
                ProductRefusal.Unreachable =>
                    Text["Gate_SignIn_Unreachable"],
                ProductRefusal.InvalidCredential =>
                    Text["Gate_SignIn_InvalidCredential"],
                _ => answer.Detail ?? Text["Gate_SignIn_Refused", Product],
            };

            // The standing is read back from the shared service whether the sign-in succeeded or
            // was refused, since this host keeps none of its own.
            _standing = Account.Standing;
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Asks the shared service for the standing again; the host holds no standing of its own.
    /// </summary>
    private async Task CheckAgainAsync()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        try
        {
            // A stale confirmation clears the moment the person asks again — otherwise a fresh answer can render
            // next to an old "code sent" line it no longer matches.
            _resent = null;
            // The fresh standing replaces the old one whatever it is, including Unreachable.
            _standing = await Account.CheckAgainAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Asks Jalronor to send the verification again. Shows a confirmation rather than the standing page — the
    /// standing is unchanged until the person verifies.
    /// </summary>
    private async Task ResendAsync()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        try
        {
            var answer = await Account.ResendVerificationAsync();

            _resent = answer.Refusal switch
            {
                null => Text["Gate_Unverified_Resent"],
                ProductRefusal.Unreachable => Text["Gate_Unreachable_Text"],
                _ => answer.Detail ?? Text["Gate_Unverified_NotResent"],
            };
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The standing itself is left unchanged, so Back returns to the page the person came from.
    /// </summary>
    private void ShowNonCommercial() => _declaringFrom = _standing;

    private void Back() => _declaringFrom = null;

    private async Task UseNonCommercialAsync()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        try
        {
            _standing = await Account.UseNonCommercialAsync();
            // Cleared after the standing is set, so the panel closes only once the declaration has
            // been accepted.
            _declaringFrom = null;

            // One navigation back to the root, so the program renders from its start.
            Navigation.NavigateTo("/", forceLoad: false);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task ShowOfflineAsync()
    {
        _activatingOffline = true;
        _offlineRefusal = null;
        // Cleared before the fetch, so the panel shows no code until this fetch returns one.
        _machineCode = null;

        _machineCode = await Account.OfflineMachineCodeAsync();
    }

    private void BackFromOffline()
    {
        _activatingOffline = false;
        _offlineRefusal = null;
    }

    private Task ActivateOfflineAsync(string key) => ActivatingAsync(() => Account.ActivateOfflineAsync(key));

    /// <summary>Activates from a licence file the person picks.</summary>
    private Task OpenLicenseFileAsync() => ActivatingAsync(() => Account.ActivateOfflineFromFileAsync());

    private async Task ActivatingAsync(Func<Task<OfflineActivation?>> activate)
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        try
        {
            var activation = await activate();

            // When nothing comes back, the panel stays open and any earlier refusal stays on it.
            if (activation is null)
            {
                return; // nothing was activated.
            }

            _offlineRefusal = activation.Refusal;

            // Only a successful activation closes the panel. A refusal keeps it open with the
            // reason shown.
            if (activation.Refusal is null)
            {
                _activatingOffline = false;
                _standing = Account.Standing;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Forgets the held device code once the person has released the device.
    /// </summary>
    private async Task ReleasedAsync()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        try
        {
            // Once the code is forgotten, the notice that shows it goes.
            await Account.ForgetDeactivationCodeAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Handles the device's deactivation the same way as a sign-out.
    /// </summary>
    internal Task DeactivatedAsync() => SignedOutAsync();

    private Task SignOutAsync() => Account.SignOutAsync();

    /// <summary>
    /// Ends the session: the host clears its state and goes back to the root, the one place that decides what to
    /// render now.
    /// </summary>
    private async Task SignedOutAsync()
    {
        // Every piece of per-session state goes back to its start, so the next person sees none of
        // the last one's refusals or open panels.
        _standing = Account.Standing;
        _declaringFrom = null;
        _activatingOffline = false;
        _offlineRefusal = null;
        _refusal = null;
        _resent = null;
        // Cleared even if a request is still running, so the fresh screen's buttons are not left
        // disabled.
        _busy = false;

        Navigation.NavigateTo("/", forceLoad: false);
        // The event can arrive off the renderer's context, so the re-render is sent through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }
}
