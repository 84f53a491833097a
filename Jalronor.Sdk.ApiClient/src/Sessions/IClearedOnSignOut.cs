namespace Jalronor.Sdk.ApiClient.Sessions;

/// <summary>Something the signed-in account kept on the machine, let go of when the account
/// signs out, changes or is asked about again.</summary>
public interface IClearedOnSignOut
{
    Task ClearAsync(CancellationToken cancellationToken);
}
