namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Keeps the user's declaration that the product is used for non-commercial purposes.</summary>
public interface INonCommercialUseStore
{
    /// <summary>When the use was declared; <c>null</c> when it is not.</summary>
    Task<DateTimeOffset?> DeclaredOnAsync(CancellationToken cancellationToken);

    Task DeclareAsync(DateTimeOffset declaredOn, CancellationToken cancellationToken);

    Task WithdrawAsync(CancellationToken cancellationToken);
}
