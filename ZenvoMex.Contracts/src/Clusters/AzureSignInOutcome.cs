namespace ZenvoMex.Contracts.Clusters;

/// <summary>What an attempt to sign a user in to an Azure tenant finished as.</summary>
public enum AzureSignInOutcome
{
    SignedIn,
    Cancelled,

    /// <summary>The sign-in ran and did not sign the user in.</summary>
    NotSignedIn,

    /// <summary>The attempt was refused; the result carries why.</summary>
    Refused,
}
