/*
 * Keeps a license, a last-seen instant, a pending nonce and a pending deactivation code in four
 * fields, each read and written under one lock. Every method checks cancellation before taking the
 * lock, then finishes at once and returns an already completed task. The nonce and code members go
 * through the private Read and Write helpers, which run a given delegate inside the lock. Only
 * SeenAsync compares before storing; every other write replaces the value outright.
 */
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Holds one kept license and the offline-attestation bookkeeping in memory, under a
/// lock.</summary>
/// <remarks><para>Nothing held here survives a restart. Clearing removes the kept license;
/// the last-seen instant and the pending nonce and deactivation code have their own
/// members.</para>
/// <para>All state is guarded by a lock, so the store is safe under concurrent use.</para></remarks>
public sealed class InMemoryLicenseStore : ILicenseStore
{
    private readonly Lock _gate = new();

    /// <summary>
    /// Replaced whole by KeepAsync and set to null by ClearAsync; ClearAsync leaves the other three
    /// fields as they are.
    /// </summary>
    private KeptLicense? _license;
    /// <summary>
    /// Stays null until the first SeenAsync, then holds the latest instant passed in.
    /// </summary>
    private DateTimeOffset? _lastSeenOn;
    private string? _pendingNonce;
    private string? _pendingDeactivationCode;

    /// <inheritdoc />
    public Task<KeptLicense?> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            return Task.FromResult(_license);
        }
    }

    /// <inheritdoc />
    public Task KeepAsync(KeptLicense license, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(license);
        ArgumentException.ThrowIfNullOrWhiteSpace(license.Token, nameof(license));
        // The argument checks run before this, so a bad license throws even when the token is
        // already cancelled.
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            _license = license;
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task ClearAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            _license = null;
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<DateTimeOffset?> LastSeenOnAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            return Task.FromResult(_lastSeenOn);
        }
    }

    /// <inheritdoc />
    public Task SeenAsync(DateTimeOffset instant, CancellationToken cancellationToken)
    {
        // Example: after SeenAsync with instant t and then with an earlier one, LastSeenOnAsync
        // still returns t; an equal instant changes nothing either.
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            // Monotonic: a late-finishing call never walks the recorded instant back.
            if (_lastSeenOn is null || instant > _lastSeenOn.Value)
                _lastSeenOn = instant;
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<string?> PendingNonceAsync(CancellationToken cancellationToken) =>
        Read(() => _pendingNonce, cancellationToken);

    /// <inheritdoc />
    public Task KeepPendingNonceAsync(string nonce, CancellationToken cancellationToken)
    {
        // Only a non-blank nonce can be kept; clearing it goes through ForgetPendingNonceAsync,
        // which stores null by the same Write path.
        ArgumentException.ThrowIfNullOrWhiteSpace(nonce);
        return Write(() => _pendingNonce = nonce, cancellationToken);
    }

    /// <inheritdoc />
    public Task ForgetPendingNonceAsync(CancellationToken cancellationToken) =>
        Write(() => _pendingNonce = null, cancellationToken);

    /// <inheritdoc />
    public Task<string?> PendingDeactivationCodeAsync(CancellationToken cancellationToken) =>
        Read(() => _pendingDeactivationCode, cancellationToken);

    /// <inheritdoc />
    public Task KeepPendingDeactivationCodeAsync(string code, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        return Write(() => _pendingDeactivationCode = code, cancellationToken);
    }

    /// <inheritdoc />
    public Task ForgetPendingDeactivationCodeAsync(CancellationToken cancellationToken) =>
        Write(() => _pendingDeactivationCode = null, cancellationToken);

    /// <summary>
    /// The delegate runs inside the lock, so the field is read when the method is called, not when
    /// the task is awaited.
    /// </summary>
    private Task<string?> Read(Func<string?> value, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            return Task.FromResult(value());
        }
    }

    /// <summary>
    /// Cancellation is checked before the lock is taken, so a cancelled token leaves the field
    /// untouched.
    /// </summary>
    private Task Write(Action change, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            change();
        }

        return Task.CompletedTask;
    }
}
