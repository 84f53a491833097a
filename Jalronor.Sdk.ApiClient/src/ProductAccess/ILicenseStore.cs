namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Keeps one license, when the clock was last seen, and the pending nonce and
/// deactivation code of an offline activation.</summary>
public interface ILicenseStore
{
    Task<KeptLicense?> ReadAsync(CancellationToken cancellationToken);

    Task KeepAsync(KeptLicense license, CancellationToken cancellationToken);

    /// <summary>Lets go of the kept license only.</summary>
    Task ClearAsync(CancellationToken cancellationToken);

    Task<DateTimeOffset?> LastSeenOnAsync(CancellationToken cancellationToken);

    /// <summary>Records <paramref name="instant"/> when it is later than the one recorded.</summary>
    Task SeenAsync(DateTimeOffset instant, CancellationToken cancellationToken);

    Task<string?> PendingNonceAsync(CancellationToken cancellationToken);

    Task KeepPendingNonceAsync(string nonce, CancellationToken cancellationToken);

    Task ForgetPendingNonceAsync(CancellationToken cancellationToken);

    Task<string?> PendingDeactivationCodeAsync(CancellationToken cancellationToken);

    Task KeepPendingDeactivationCodeAsync(string code, CancellationToken cancellationToken);

    Task ForgetPendingDeactivationCodeAsync(CancellationToken cancellationToken);
}
