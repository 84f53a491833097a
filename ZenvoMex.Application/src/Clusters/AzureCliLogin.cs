/*
 * Holds the outcome of an Azure CLI sign-in, with SignedIn and Cancelled as shared instances and
 * only NotSignedIn carrying a message.
 */
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

public sealed record AzureCliLogin
{
    private AzureCliLogin(AzureSignInOutcome outcome, string? error)
    {
        Outcome = outcome;
        Error = error;
    }

    public static AzureCliLogin SignedIn { get; } = new(AzureSignInOutcome.SignedIn, null);

    public static AzureCliLogin Cancelled { get; } = new(AzureSignInOutcome.Cancelled, null);

    /// <summary>
    /// A blank message becomes null and any other is trimmed, so "  expired " yields "expired".
    /// </summary>
    public static AzureCliLogin NotSignedIn(string? error) =>
        new(AzureSignInOutcome.NotSignedIn, string.IsNullOrWhiteSpace(error) ? null : error.Trim());

    public AzureSignInOutcome Outcome { get; }

    public string? Error { get; }
}
