namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>
/// The addresses the client talks to and the identity host serves.
/// </summary>
public static class IdentityRoutes
{
    /// <summary>
    /// How every address here opens.
    /// </summary>
    public const string Prefix = "/identity";

    /// <summary>
    /// Opens a session with an email and a password.
    /// </summary>
    public const string SignIn = Prefix + "/sign-in";

    /// <summary>
    /// Ends the session the call is made with.
    /// </summary>
    public const string SignOut = Prefix + "/sign-out";

    /// <summary>
    /// The person the session belongs to.
    /// </summary>
    public const string Me = Prefix + "/me";

    /// <summary>
    /// Sends the mail that verifies the person's address once more.
    /// </summary>
    public const string EmailVerification = Prefix + "/email/verification";
}
