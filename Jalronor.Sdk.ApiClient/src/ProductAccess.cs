using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.ApiClient.Entitlements;
using Jalronor.Sdk.ApiClient.Identity;
using Jalronor.Sdk.ApiClient.Results;
using Jalronor.Sdk.ApiClient.Sessions;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Entitlements.Contracts.Licenses;
using Jalronor.Sdk.Identity.Contracts;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.Signatures;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

public sealed partial class ProductAccess
{
    #region Fields

    public const string InvalidCredentialCode = "identity.access.invalid_credential";
    public const string NotVerifiedCode = "identity.email.not_verified";
    public const string BillingPermission = "account.billing";
    public static readonly TimeSpan ClockTurnedBackTolerance = TimeSpan.FromHours(1);
    private const int NonceBytes = 32;
    private readonly IApiSessionStore _sessions;
    private readonly IIdentityClient _identity;
    private readonly IEntitlementsClient _entitlements;
    private readonly IEnumerable<IClearedOnSignOut> _kept;
    private readonly ProductAccessOptions _product;
    private readonly INonCommercialUseStore _declaration;
    private readonly TimeProvider _clock;
    private readonly IMachineIdentity _machine;
    private readonly ILicenseStore _licenses;
    private readonly ProductLicenseOptions _keys;
    private readonly ILogger<ProductAccess> _log;
    private readonly JalronorSite _site;
    private readonly IFileDialogs? _dialogs;
    private readonly IMachineFiles? _files;
    private string? _holder;
    #endregion

    public ProductAccess(IApiSessionStore sessions, IIdentityClient identity,
                         IEntitlementsClient entitlements, IEnumerable<IClearedOnSignOut> kept,
                         IOptions<ProductAccessOptions> product,
                         INonCommercialUseStore declaration, TimeProvider clock,
                         IMachineIdentity machine, ILicenseStore licenses,
                         IOptions<ProductLicenseOptions> keys, ILogger<ProductAccess> log,
                         JalronorSite site, IFileDialogs? dialogs = null, IMachineFiles? files = null)
    {
        ArgumentNullException.ThrowIfNull(site);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(licenses);
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(sessions);
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(entitlements);
        ArgumentNullException.ThrowIfNull(kept);
        ArgumentNullException.ThrowIfNull(product);
        ArgumentNullException.ThrowIfNull(declaration);
        ArgumentNullException.ThrowIfNull(clock);

        _declaration = declaration;
        _clock = clock;
        _sessions = sessions;
        _identity = identity;
        _entitlements = entitlements;
        _kept = kept;
        _product = product.Value;
        _machine = machine;
        _licenses = licenses;
        _keys = keys.Value;
        _log = log;
        _site = site;
        _dialogs = dialogs;
        _files = files;
    }

    public event Func<Task>? SignedOut;

    /// <summary>
    /// Where the user stands with the product; set by StandingAsync and SignInAsync.
    /// </summary>
    public ProductStanding Standing { get; private set; }

    /// <summary>
    /// Whether the last check found the stored session ended, so a screen can say once that the sign-in is asked for again.
    /// </summary>
    public bool SessionEnded { get; private set; }

    /// <summary>
    /// Whether the last entitlement check found the product declared for non-commercial use.
    /// </summary>
    public bool IsNonCommercial => Standing == ProductStanding.NonCommercial;

    /// <summary>
    /// When the use for non-commercial purposes was declared, if it has been.
    /// </summary>
    public DateTimeOffset? NonCommercialSince { get; private set; }

    /// <summary>
    /// The account the last sign-in brought in; nothing before it.
    /// </summary>
    public CurrentUserResponse? Person { get; private set; }

    /// <summary>
    /// The edition of the grant the last license blob held.
    /// </summary>
    public string? PlanId { get; private set; }

    /// <summary>
    /// When the grant the last license blob held stops being offered.
    /// </summary>
    public DateTimeOffset? LicenseExpiresOn { get; private set; }

    /// <summary>
    /// Whether the entitlement was taken from the license kept on the machine because the API could not be reached; clears on the API being reached.
    /// </summary>
    public bool Offline { get; private set; }

    /// <summary>
    /// Whether the entitlement was taken from a license key carried in <em>by hand</em> rather than one this machine fetched from the API itself.
    /// </summary>
    public bool OfflineKey { get; private set; }

    /// <summary>
    /// The code that would take this machine off the license, kept through a failure to deliver it; empty once delivered.
    /// </summary>
    public string? PendingDeactivationCode { get; private set; }

    /// <summary>
    /// The page an entitlement is taken up on for a machine with no internet connection.
    /// </summary>
    public Uri OfflineActivationPage => _site.AddressOf(_site.SubscriptionPage);

    /// <summary>
    /// The name to show for whoever the last sign-in brought in.
    /// </summary>
    public string Name =>
        Person is { } account
            ? string.IsNullOrWhiteSpace(account.DisplayName) ? account.Email ?? string.Empty : account.DisplayName
            : _holder ?? string.Empty;

    /// <summary>
    /// Whether the signed-in person administers billing - enough to add a license for the account by hand, reach the paid area, or carry this machine's own records to someone.
    /// </summary>
    public bool AdministersBilling =>
        Person is not null &&
        Person.Access.Any(granted =>
            Jalronor.Sdk.Security.Authorization.Access.TryParse(
                granted, null, out var access) &&
            string.Equals(access.Permission, BillingPermission, StringComparison.Ordinal) &&
            access.Satisfies(AccessLevel.Administer));

    /// <summary>
    /// Where the product stands, weighed against the non-commercial declaration.
    /// </summary>
    public async Task<ProductStanding> StandingAsync(CancellationToken cancellationToken = default)
    {
        var account = await AccountAsync(cancellationToken).ConfigureAwait(false);
        var standing = await WeighedAsync(account, cancellationToken).ConfigureAwait(false);
        return Standing = standing;
    }

    /// <summary>
    /// Asks again where the user stands: what the signed-in account kept is let go of first, keeping the saved session, so a user who has since put the entitlement in is found entitled.
    /// </summary>
    public async Task<ProductStanding> CheckAgainAsync(CancellationToken cancellationToken = default)
    {
        await ForgetWhatWasKeptAsync(cancellationToken).ConfigureAwait(false);
        var account = await AccountAsync(cancellationToken).ConfigureAwait(false);
        var standing = await WeighedAsync(account, cancellationToken).ConfigureAwait(false);
        return Standing = standing;
    }

    public async Task<ProductAnswer> SignInAsync(SignInRequest request,
                                                 CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var result = await _identity.SignInAsync(request, cancellationToken).ConfigureAwait(false);
        if (result.IsFailure)
            return Refused(result.Problem);
        var access = result.Value;
        if (access is not null)
        {
            // A kept online license for another user is cleared before the new session is used, so
            // the wrong person's license is never used as an offline fallback.
            await LetGoOfALicenseOfAnotherAsync(access.UserId, cancellationToken).ConfigureAwait(false);
            // Local state is cleared only when the user changes. A sign-in by the same user keeps
            // it until DecideAsync replaces it.
            if (Person is { } previous && previous.UserId != access.UserId)
                Forget();
        }

        await ForgetWhatWasKeptAsync(cancellationToken).ConfigureAwait(false);
        // SessionEnded is reset only after a decision is reached, so a failure during that
        // decision leaves the earlier flag as it was.
        var standing = await DecideAsync(cancellationToken).ConfigureAwait(false);
        SessionEnded = false;
        Standing = await WeighedAsync(standing, cancellationToken).ConfigureAwait(false);
        // The refusal is judged by the account standing before the declaration is weighed, so a
        // signed-out user with a declaration still gets Refused.
        return standing == ProductStanding.SignedOut
            ? new ProductAnswer { Standing = Standing, Refusal = ProductRefusal.Refused }
            : new ProductAnswer { Standing = Standing };
    }

    public async Task<ProductAnswer> ResendVerificationAsync(CancellationToken cancellationToken = default)
    {
        var result = await _identity.ResendEmailVerificationAsync(cancellationToken).ConfigureAwait(false);
        return result.IsSuccess ? new() { Standing = Standing } : Refused(result.Problem);
    }

    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        // What the account kept is let go of whatever the service answered to the sign-out.
        await _identity.SignOutAsync(cancellationToken).ConfigureAwait(false);
        await LetGoOfTheOnlineLicenseAsync(cancellationToken).ConfigureAwait(false);
        Forget();
        SessionEnded = false;
        // A kept key still holding for the machine, else the kept declaration, else signed out; SignedOut is told unless a kept key holds.
        var standing = await WeighedAsync(await KeyAsync(cancellationToken).ConfigureAwait(false) ?? ProductStanding.SignedOut,
            cancellationToken).ConfigureAwait(false);
        Standing = standing;
        // When a key holds, the user keeps working on it, so the host is not told of a sign-out.
        if (!OfflineKey)
            await TellSignedOutAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The code to hand over for an offline activation of this machine.
    /// </summary>
    public async Task<string> OfflineMachineCodeAsync(CancellationToken cancellationToken = default)
    {
        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);

        // Kept so a key answering an earlier code still fits; a missing or malformed one is replaced.
        var nonce = await _licenses.PendingNonceAsync(cancellationToken).ConfigureAwait(false);
        // The kept nonce is reused only when it decodes to exactly 16 bytes. Otherwise a new one
        // is generated and stored before the code is written out.
        if (nonce is null ||
            !Base64Url.IsValid(nonce.AsSpan(), out var decodedLength) || decodedLength != 16)
        {
            nonce = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16));
            await _licenses.KeepPendingNonceAsync(nonce, cancellationToken).ConfigureAwait(false);
        }

        var name = Environment.MachineName;
        return new OfflineMachineCode
        {
            Product = _product.Product,
            Machine = machine,
            Nonce = nonce,
            MachineName = string.IsNullOrWhiteSpace(name) ? null : name,
        }.Write();
    }

    /// <summary>
    /// Takes a key carried in by hand; <see cref="OfflineActivation.Refusal"/> says why one is not.
    /// </summary>
    public async Task<OfflineActivation> ActivateOfflineAsync(string key,
                                                               CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Whitespace, such as line breaks a mail put into the key, is dropped.
        var token = new string(key.Where(character => !char.IsWhiteSpace(character)).ToArray());

        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);
        var nonce = await _licenses.PendingNonceAsync(cancellationToken).ConfigureAwait(false);
        var lastSeenOn = await _licenses.LastSeenOnAsync(cancellationToken).ConfigureAwait(false);
        if (KeyRefusal(token, machine, lastSeenOn, nonce, answersTheCode: true,
                out var claims) is { } refusal)
            return new OfflineActivation { Refusal = refusal };

        // The key is kept, and the code it answered and any pending deactivation code are let go of.
        await _licenses.KeepAsync(new KeptLicense { Token = token }, cancellationToken).ConfigureAwait(false);
        await _licenses.ForgetPendingNonceAsync(cancellationToken).ConfigureAwait(false);
        await _licenses.ForgetPendingDeactivationCodeAsync(cancellationToken).ConfigureAwait(false);
        // Recording the key's issue time as last seen lifts the reference clock, so a later clock
        // turned back before the issue time is caught.
        await _licenses.SeenAsync(claims!.IssuedOn, cancellationToken).ConfigureAwait(false);
        EnterOnTheKey(claims);
        Standing = await WeighedAsync(ProductStanding.Entitled, cancellationToken).ConfigureAwait(false);
        return new OfflineActivation();
    }

    /// <summary>
    /// Takes a key from a file picked out on this machine, through the <see cref="IFileDialogs"/> and the <see cref="IMachineFiles"/> composed with the host.
    /// </summary>
    /// <returns>
    /// The activation of the file chosen; <c>null</c> when none was chosen.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// Nothing composed the dialogs or the files - a host with no route into the file system, or a test.
    /// </exception>
    public async Task<OfflineActivation?> ActivateOfflineFromFileAsync(
        CancellationToken cancellationToken = default)
    {
        if (_dialogs is null || _files is null)
            throw new InvalidOperationException(
                $"A license key is opened from a file through the {nameof(IFileDialogs)} and the " +
                $"{nameof(IMachineFiles)} of the host, and this one composed none.");

        var chosen = await _dialogs.OpenAsync([OfflineLicenseFile.Kind], cancellationToken)
                                   .ConfigureAwait(false);
        if (chosen is null)
            return null;

        var read = await _files.ReadTextAsync(chosen, cancellationToken).ConfigureAwait(false);
        // Content larger than 16384 UTF-8 bytes is refused as Unreadable before any parsing is
        // done.
        if (read.Refusal is not null || read.Content is not { } content ||
            Encoding.UTF8.GetByteCount(content) > 16384)
            return new OfflineActivation { Refusal = OfflineActivationRefusal.Unreadable };
        return await ActivateOfflineAsync(content, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes this machine off the offline license and keeps the deactivation code until it has been delivered.
    /// </summary>
    /// <returns>
    /// The code to take to someone with a path into the account.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    /// No license key carried in by hand is kept on the machine.
    /// </exception>
    public async Task<string> DeactivateOfflineAsync(CancellationToken cancellationToken = default)
    {
        var kept = await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false);
        if (kept is null || !SignedEnvelope.TryOpen(kept.Token, _keys.Trusted(), out var body) ||
            LicenseClaims.Read(body) is not { IsOffline: true, LicenseId: { } licenseId })
            throw new InvalidOperationException("No license key is kept on the machine to deactivate.");

        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);
        var code = new DeactivationCode
        {
            Product = _product.Product,
            Machine = machine,
            LicenseId = licenseId,
            DeactivatedOn = _clock.GetUtcNow(),
        }.Write();

        // The key is let go of before the code is kept, and the code kept before it is handed out, so it can be delivered again later.
        await _licenses.ClearAsync(cancellationToken).ConfigureAwait(false);
        await _licenses.KeepPendingDeactivationCodeAsync(code, cancellationToken).ConfigureAwait(false);
        Forget();
        // Re-weighing the standing also loads PendingDeactivationCode through WeighedAsync.
        await StandingAsync(cancellationToken).ConfigureAwait(false);
        return code;
    }

    /// <summary>
    /// Lets go of the pending deactivation code once it has been delivered or walked away from.
    /// </summary>
    public async Task ForgetDeactivationCodeAsync(CancellationToken cancellationToken = default)
    {
        await _licenses.ForgetPendingDeactivationCodeAsync(cancellationToken).ConfigureAwait(false);
        PendingDeactivationCode = null;
    }

    /// <summary>
    /// Declares the use of the product for non-commercial purposes and keeps the declaration on this machine.
    /// </summary>
    public async Task<ProductStanding> UseNonCommercialAsync(CancellationToken cancellationToken = default)
    {
        // An entitled product is never declared non-commercial, and the call leaves the standing
        // unchanged.
        if (Standing == ProductStanding.Entitled)
            return Standing;

        var declaredOn = _clock.GetUtcNow();
        await _declaration.DeclareAsync(declaredOn, cancellationToken).ConfigureAwait(false);
        NonCommercialSince = declaredOn;
        return Standing = ProductStanding.NonCommercial;
    }

    /// <summary>
    /// Withdraws the non-commercial declaration and reviews where the product then stands; SignedOut is told when that leaves the user signed out and they were not before.
    /// </summary>
    public async Task<ProductStanding> LeaveNonCommercialAsync(CancellationToken cancellationToken = default)
    {
        var before = Standing;
        await _declaration.WithdrawAsync(cancellationToken).ConfigureAwait(false);
        var standing = await StandingAsync(cancellationToken).ConfigureAwait(false);
        // The host is told only on a change into SignedOut, not when the user was already signed
        // out.
        if (standing == ProductStanding.SignedOut && before != ProductStanding.SignedOut)
            await TellSignedOutAsync().ConfigureAwait(false);
        return standing;
    }

    #region Private Methods

    /// <summary>
    /// Where the account - a license key carried in by hand or an API session - says the user stands, before any declaration is weighed; a key is answered on the machine without asking the API.
    /// </summary>
    private async Task<ProductStanding> AccountAsync(CancellationToken cancellationToken)
    {
        if (await KeyAsync(cancellationToken).ConfigureAwait(false) is { } standing)
            return standing;
        // With no session, only the online license is let go of, and a kept key has already been
        // handled above.
        if (await _sessions.ReadAsync(cancellationToken).ConfigureAwait(false) is null)
        {
            await LetGoOfTheOnlineLicenseAsync(cancellationToken).ConfigureAwait(false);
            Forget();
            return ProductStanding.SignedOut;
        }

        return await AskTheApiAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Where the account says the user stands: a kept license key, else the API asked afresh.
    /// </summary>
    private async Task<ProductStanding> DecideAsync(CancellationToken cancellationToken) =>
        await KeyAsync(cancellationToken).ConfigureAwait(false) ??
        await AskTheApiAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The entitlement a kept license key carried in by hand holds on this machine; <c>null</c> when no such key is kept or it no longer holds.
    /// </summary>
    private async Task<ProductStanding?> KeyAsync(CancellationToken cancellationToken)
    {
        var kept = await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false);
        if (kept is null || !IsKey(kept.Token))
            return null;

        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);
        var lastSeenOn = await _licenses.LastSeenOnAsync(cancellationToken).ConfigureAwait(false);
        var refusal = KeyRefusal(kept.Token, machine, lastSeenOn, nonce: null, answersTheCode: false,
                out var claims);
        if (refusal is null)
        {
            await _licenses.SeenAsync(_clock.GetUtcNow(), cancellationToken).ConfigureAwait(false);
            EnterOnTheKey(claims!);
            return ProductStanding.Entitled;
        }

        // A key refused only because the clock stands behind is kept, since the clock rather than the key may be wrong; any other refusal is for good.
        if (refusal is not OfflineActivationRefusal.ClockBehind)
            await _licenses.ClearAsync(cancellationToken).ConfigureAwait(false);
        // OfflineKey is cleared so that SignOutAsync tells SignedOut when the key no longer holds.
        OfflineKey = false;
        return null;
    }

    /// <summary>
    /// Why a license key carried in is not one this machine holds, or <c>null</c> when it holds - and, the key holding, <paramref name="claims"/> holds its reading.
    /// </summary>
    /// <param name="lastSeenOn">
    /// When this machine last consulted the clock; a clock behind it by more than the tolerance is <see cref="OfflineActivationRefusal.ClockBehind"/>.
    /// </param>
    /// <param name="nonce">
    /// The code the machine sent, or <c>null</c> when none is pending.
    /// </param>
    /// <param name="answersTheCode">
    /// Whether the key must answer <paramref name="nonce"/>; one that does not is <see cref="OfflineActivationRefusal.OtherCode"/>.
    /// </param>
    /// <remarks>
    /// The order decides what is reported: the shape, the signature, another product, no feature of this product, another machine, not an offline key, another code, expired, and last a clock standing behind.
    /// </remarks>
    private OfflineActivationRefusal? KeyRefusal(string token, string machine,
        DateTimeOffset? lastSeenOn, string? nonce, bool answersTheCode,
        out LicenseClaims? claims)
    {
        static bool IsSegment(string segment) => segment.Length > 0 && Base64Url.IsValid(segment.AsSpan());

        claims = null;
        var parts = token.Split('.');
        // A token is exactly three non-empty Base64Url segments. Anything else is Malformed before
        // any signature work is done.
        if (parts is not [{ } head, { } body, { } signature] || !IsSegment(head) ||
            !IsSegment(body) || !IsSegment(signature))
            return OfflineActivationRefusal.Malformed;
        if (!SignedEnvelope.TryOpen(token, _keys.Trusted(), out var announcement))
            return OfflineActivationRefusal.Signature;
        if (LicenseClaims.Read(announcement) is not { } read)
            return OfflineActivationRefusal.Malformed;

        var now = _clock.GetUtcNow();
        // The reference clock is the later of the last recorded reading and the key's issue time,
        // so a machine clock behind either of them by more than the tolerance is refused. For
        // example, a key issued at 12:00 and last seen at 15:00 has a reference of 15:00, and a
        // clock reading before 14:00 is ClockBehind.
        var clockNow = lastSeenOn is { } seen && seen > read.IssuedOn ? seen : read.IssuedOn;
        // The checks are ordered so that identity mismatches are reported before time-based ones.
        // A key for another machine is always OtherMachine, even when it has also expired.
        OfflineActivationRefusal? refusal = !string.Equals(read.Product, _product.Product, StringComparison.Ordinal)
            ? OfflineActivationRefusal.OtherProduct
            : read.Features is null || !read.Features.Contains(_product.Feature, StringComparer.Ordinal)
                ? OfflineActivationRefusal.NoFeature
                : !string.Equals(read.Machine, machine, StringComparison.Ordinal)
                    ? OfflineActivationRefusal.OtherMachine
                    : !read.IsOffline
                        ? OfflineActivationRefusal.NotOffline
                        : answersTheCode && (nonce is null || !string.Equals(read.Nonce, nonce, StringComparison.Ordinal))
                            ? OfflineActivationRefusal.OtherCode
                            : read.ExpiresOn <= now
                                ? OfflineActivationRefusal.Expired
                                : now < clockNow - ClockTurnedBackTolerance
                                    ? OfflineActivationRefusal.ClockBehind
                                    : null;
        // Claims are handed out only with a null refusal, so callers may use claims! only after
        // they have checked that the refusal is null.
        claims = refusal is null ? read : null;
        return refusal;
    }

    /// <summary>
    /// Whether a token is a license key carried in by hand, read from its body alone, before any signature or product check.
    /// </summary>
    private static bool IsKey(string token)
    {
        // This only classifies the token, and its signature is not checked here. It decides which
        // path handles a kept token, and it never grants an entitlement on its own.
        var parts = token.Split('.');
        return parts is [{ } head, { } body, { } signature] &&
               Base64Url.IsValid(body.AsSpan()) &&
               LicenseClaims.Read(Base64Url.DecodeFromChars(body.AsSpan())) is { IsOffline: true };
    }

    /// <summary>
    /// Lets go of a license this machine fetched online; a kept license key carried in by hand is never let go of here.
    /// </summary>
    private async Task LetGoOfTheOnlineLicenseAsync(CancellationToken cancellationToken)
    {
        if (await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false) is { } kept && !IsKey(kept.Token))
            await _licenses.ClearAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Where the account stands, weighed against the non-commercial declaration, and the deactivation code still to be delivered is brought in.
    /// </summary>
    private async Task<ProductStanding> WeighedAsync(ProductStanding account,
                                                     CancellationToken cancellationToken)
    {
        PendingDeactivationCode = await _licenses.PendingDeactivationCodeAsync(cancellationToken)
                                                 .ConfigureAwait(false);
        // The declaration overrides every standing except Entitled, including SignedOut and
        // Unreachable. NonCommercialSince is refreshed on every call.
        return (NonCommercialSince = await _declaration.DeclaredOnAsync(cancellationToken)
                                                       .ConfigureAwait(false)) is not null &&
               account != ProductStanding.Entitled
            ? ProductStanding.NonCommercial
            : account;
    }

    /// <summary>
    /// Tells the host that the user is signed out; it decides what follows.
    /// </summary>
    private async Task TellSignedOutAsync()
    {
        if (SignedOut is { } tell)
            await tell().ConfigureAwait(false);
    }

    /// <summary>
    /// Asks the API where the account stands, keeping the license that comes back for the next time the API cannot be reached.
    /// </summary>
    private async Task<ProductStanding> AskTheApiAsync(CancellationToken cancellationToken)
    {
        // When the API was last asked is recorded for the clock's sake.
        await _licenses.SeenAsync(_clock.GetUtcNow(), cancellationToken).ConfigureAwait(false);

        var me = await _identity.MeAsync(cancellationToken).ConfigureAwait(false);
        if (me is not { IsSuccess: true, Value: { } person })
            return IsOutOfReach(me.Problem)
                ? await OfflineAsync(null, cancellationToken).ConfigureAwait(false)
                : await EndedAsync(cancellationToken).ConfigureAwait(false);

        // A fresh code every attempt, none being reused, none being kept.
        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);
        // This is a fresh random value of NonceBytes bytes. Verified requires the returned license
        // to echo it, so a license answering an earlier request is not taken.
        var nonce = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(NonceBytes));
        var license = await _entitlements.LicenseAsync(new LicenseRequest
        {
            Product = _product.Product,
            Machine = machine,
            MachineName = MachineName(),
            Nonce = nonce,
        }, cancellationToken).ConfigureAwait(false);

        if (license.IsFailure)
        {
            // Out of reach: the kept license holds until its own expiry.
            if (IsOutOfReach(license.Problem))
                return await OfflineAsync(person, cancellationToken).ConfigureAwait(false);
            // Only a 401 ends the session here, never a connectivity or server failure.
            if (license.Problem?.Status is System.Net.HttpStatusCode.Unauthorized)
                return await EndedAsync(cancellationToken).ConfigureAwait(false);
            // Refused: the account is kept; an unverified account keeps the kept license, anything else lets go of the online license.
            Enter(person, null, null);
            // An unverified account returns before the online license is let go of, so the kept
            // license stays for when the email has been verified.
            if (string.Equals(license.Problem?.Code, NotVerifiedCode, StringComparison.Ordinal))
                return ProductStanding.Unverified;
            await LetGoOfTheOnlineLicenseAsync(cancellationToken).ConfigureAwait(false);
            // A machine-limit refusal is told apart by its problem code. Any other refusal is
            // NotEntitled.
            return string.Equals(license.Problem?.Code, "entitlements.license.machine_limit",
                    StringComparison.Ordinal)
                ? ProductStanding.MachineLimitReached
                : ProductStanding.NotEntitled;
        }

        var token = license.Value?.Token;
        // A license that does not hold falls back to the kept one rather than refusing, so a bad
        // answer is treated like an outage.
        var claims = Verified(token, machine, nonce);
        if (claims is null)
        {
            // Logged so support can see why the license was not kept.
            DoesNotHold(_log, _product.Product);
            return await OfflineAsync(person, cancellationToken).ConfigureAwait(false);
        }

        // A kept license key carried in by hand is not overwritten by the online license.
        await _licenses.SeenAsync(claims.IssuedOn, cancellationToken).ConfigureAwait(false);
        // A kept key carried in by hand takes precedence, and the online license is written only
        // when no such key is stored.
        if (await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false) is not { } kept || !IsKey(kept.Token))
            await _licenses.KeepAsync(new KeptLicense { Token = token!, Person = person }, cancellationToken)
                           .ConfigureAwait(false);
        Enter(person, claims.PlanId, claims.ExpiresOn);
        return ProductStanding.Entitled;
    }

    /// <summary>
    /// Takes the entitlement from the license kept on the machine when the API cannot be reached; unreachable when nothing kept holds for the account.
    /// </summary>
    private async Task<ProductStanding> OfflineAsync(CurrentUserResponse? answered,
        CancellationToken cancellationToken)
    {
        if (await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false) is { } kept &&
            !IsKey(kept.Token) && await KeptHoldsAsync(kept.Token, cancellationToken).ConfigureAwait(false) is { } holding &&
            (answered?.UserId.Value is not { } user || holding.User == user))
        {
            // Enter clears Offline, so Offline is set afterwards.
            Enter(answered ?? kept.Person, holding.PlanId, holding.ExpiresOn);
            Offline = true;
            return ProductStanding.Entitled;
        }

        // The account that answered is still recorded even though no license holds, so the screen
        // can show who is signed in.
        if (answered is not null)
            Enter(answered, null, null);
        else
        {
            PlanId = null;
            LicenseExpiresOn = null;
            Offline = false;
        }
        return ProductStanding.Unreachable;
    }

    /// <summary>
    /// Lets go of a kept online license held for another account than the one signing in.
    /// </summary>
    private async Task LetGoOfALicenseOfAnotherAsync(UserId user, CancellationToken cancellationToken)
    {
        if (await _licenses.ReadAsync(cancellationToken).ConfigureAwait(false) is not { } kept ||
            IsKey(kept.Token))
            return;

        var holder = SignedEnvelope.TryOpen(kept.Token, _keys.Trusted(), out var body)
            ? LicenseClaims.Read(body)?.User
            : null;
        // When the kept token fails to open or read, the holder is null, so it never matches the
        // user and is cleared.
        if (holder != user.Value)
            await _licenses.ClearAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The claims of the license kept from the last sign-in, when it holds this product and this machine and the clock has not been turned back by more than the tolerance from the later of its issue and the last time the clock was read.
    /// </summary>
    /// <returns>
    /// <c>null</c> when it does not hold.
    /// </returns>
    private async Task<LicenseClaims?> KeptHoldsAsync(string token, CancellationToken cancellationToken)
    {
        var machine = await _machine.MachineAsync(cancellationToken).ConfigureAwait(false);
        var now = _clock.GetUtcNow();
        var lastSeenOn = await _licenses.LastSeenOnAsync(cancellationToken).ConfigureAwait(false);
        if (Holding(token, machine) is not { } claims)
            return null;
        // This is the same reference-clock rule as KeyRefusal, applied to the online license when
        // the API cannot be reached. For example, with an issue time of 10:00, a last-seen time of
        // 09:00 and a tolerance of one hour, the clock may read as early as 09:00.
        var clockNow = lastSeenOn is { } seen && seen > claims.IssuedOn ? seen : claims.IssuedOn;
        return now >= clockNow - ClockTurnedBackTolerance ? claims : null;
    }

    /// <summary>
    /// The claims of the license the API has just handed over, when it holds and answers the code sent with the request.
    /// </summary>
    private LicenseClaims? Verified(string? token, string machine, string nonce) =>
        Holding(token, machine) is { } claims &&
        string.Equals(claims.Nonce, nonce, StringComparison.Ordinal)
            ? claims
            : null;

    /// <summary>
    /// The claims of a license, when it is signed by a trusted key, for this product and this machine, carries the feature this product is entitled to, and has not expired on this machine's clock.
    /// </summary>
    private LicenseClaims? Holding(string? token, string machine)
    {
        if (!SignedEnvelope.TryOpen(token, _keys.Trusted(), out var body) ||
            LicenseClaims.Read(body) is not { } claims ||
            !string.Equals(claims.Product, _product.Product, StringComparison.Ordinal) ||
            claims.Features is not { } features ||
            !features.Contains(_product.Feature, StringComparer.Ordinal) ||
            !string.Equals(claims.Machine, machine, StringComparison.Ordinal) ||
            claims.ExpiresOn <= _clock.GetUtcNow())
            return null;

        return claims;
    }

    private static string? MachineName()
    {
        var name = Environment.MachineName;
        // The name is capped at 100 characters for the request, and whitespace or empty names are
        // sent as null.
        return string.IsNullOrWhiteSpace(name) ? null : name.Length > 100 ? name[..100] : name;
    }

    [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
        Message = "The license of {Product} the API answered with does not hold - a key not " +
            "trusted, another product, machine or request, no feature of the product, or expired - " +
            "and is not kept.")]
    private static partial void DoesNotHold(ILogger log, string product);

    /// <summary>
    /// Ends the session on the API's word, letting go of the session, the online license and what the account kept.
    /// </summary>
    private async Task<ProductStanding> EndedAsync(CancellationToken cancellationToken)
    {
        await _sessions.ClearAsync(cancellationToken).ConfigureAwait(false);
        await LetGoOfTheOnlineLicenseAsync(cancellationToken).ConfigureAwait(false);
        await ForgetWhatWasKeptAsync(cancellationToken).ConfigureAwait(false);
        Forget();
        SessionEnded = true;
        return ProductStanding.SignedOut;
    }

    /// <summary>
    /// Lets go of what the signed-in account keeps.
    /// </summary>
    private async Task ForgetWhatWasKeptAsync(CancellationToken cancellationToken)
    {
        // The items are cleared one after another, and an exception stops the rest from being
        // cleared.
        foreach (var item in _kept)
            await item.ClearAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Records the account the sign-in brought in.
    /// </summary>
    private void Enter(CurrentUserResponse? person, string? planId, DateTimeOffset? expiresOn) =>
        (Person, PlanId, LicenseExpiresOn, Offline, OfflineKey, _holder) =
        (person, planId, expiresOn, false, false, null);

    /// <summary>
    /// Records the entitlement a license key carried in by hand holds.
    /// </summary>
    private void EnterOnTheKey(Jalronor.Sdk.Entitlements.Contracts.Licenses.LicenseClaims claims) =>
        (Person, PlanId, LicenseExpiresOn, Offline, OfflineKey, _holder) =
        (null, claims.PlanId, claims.ExpiresOn, true, true, claims.Holder);

    /// <summary>
    /// Forgets the standing the last sign-in reached.
    /// </summary>
    private void Forget() =>
        (Person, PlanId, LicenseExpiresOn, Offline, OfflineKey, _holder) =
        (null, null, null, false, false, null);

    /// <summary>
    /// What an API answer says, for a sign-in.
    /// </summary>
    private ProductAnswer Refused(ApiProblem? problem) => new()
    {
        Standing = Standing,
        Refusal = IsOutOfReach(problem)
            ? ProductRefusal.Unreachable
            : string.Equals(problem?.Code, InvalidCredentialCode, StringComparison.Ordinal)
                ? ProductRefusal.InvalidCredential
                : ProductRefusal.Refused,
        // The service's own wording is handed back unless the API was out of reach.
        Detail = IsOutOfReach(problem) ? null : problem?.Detail is { Length: > 0 } detail ? detail : null,
    };

    /// <summary>
    /// Whether the API could not be reached - no answer at all, the API's own codes for an outage or a timeout, or a server error.
    /// </summary>
    private static bool IsOutOfReach(ApiProblem? problem) =>
        problem is null or { Code: "api.unreachable" or "api.timeout" } ||
        (int)problem.Status >= 500;
    #endregion
}
