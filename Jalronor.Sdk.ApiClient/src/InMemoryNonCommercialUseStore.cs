namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Holds the declaration of non-commercial use in memory, under a lock.</summary>
/// <remarks><para>Nothing held here survives a restart: a fresh process starts from nothing
/// declared.</para></remarks>
public sealed class InMemoryNonCommercialUseStore : INonCommercialUseStore
{
    /// <summary>
    /// A lock guards one nullable field. Without it, a DateTimeOffset? is too wide to be read or
    /// written in a single step, and a reader on another thread could see a torn value.
    /// </summary>
    private readonly Lock _gate = new();

    private DateTimeOffset? _declaredOn;

    /// <summary>A store with nothing declared.</summary>
    public InMemoryNonCommercialUseStore()
    {
    }

    /// <summary>A store already holding a declaration made on
    /// <paramref name="declaredOn"/>.</summary>
    internal InMemoryNonCommercialUseStore(DateTimeOffset declaredOn) =>
        _declaredOn = declaredOn;

    /// <inheritdoc />
    public Task<DateTimeOffset?> DeclaredOnAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            return Task.FromResult(_declaredOn);
        }
    }

    /// <inheritdoc />
    public Task DeclareAsync(DateTimeOffset declaredOn, CancellationToken cancellationToken)
    {
        // Declaring again replaces the earlier instant without comparing the two. A later
        // declaration can therefore move the instant backwards.
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            _declaredOn = declaredOn;
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task WithdrawAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (_gate.EnterScope())
        {
            // Withdrawing when nothing is declared leaves the store unchanged.
            _declaredOn = null;
        }

        return Task.CompletedTask;
    }
}
