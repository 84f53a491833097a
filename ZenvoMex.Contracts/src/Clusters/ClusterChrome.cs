using Jalronor.Sdk.Desktop.Connections;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>
///   <para>The draft a user types for a client certificate: one certificate, one key.</para>
/// </summary>
/// <param name="Certificate">
///   The certificate's text for a Kubernetes client certificate.
/// </param>
/// <param name="Key">
///   The key's text, paired with the certificate.
/// </param>
public sealed record ClientCertificateDraft
{
    /// <summary>
    ///   <para>
    ///     Gets the certificate's text for a Kubernetes client certificate.
    ///   </para>
    /// </summary>
    public required string Certificate {
        get;
        init;
    }

    /// <summary>
    ///   <para>
    ///     Gets the key's text, paired with the certificate.
    ///   </para>
    /// </summary>
    public required string Key {
        // Equality and hashing still use the key's text; only printing hides it.
        get;
        init;
    }

#pragma warning disable CA1034
    /// <summary>
    ///   <para>
    ///     Prints all the members of the draft, <em>without the key's text</em> — the certificate's
    ///     length shows the draft is there without exposing it.
    ///   </para>
    /// </summary>
    /// <param name="builder">The builder to print in.</param>
    /// <returns>Always <see langword="true"/>, as a list here always has members to separate.</returns>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The generated ToString calls this method in place of listing the members, so the key's
        // text never reaches the output. A draft prints as "ClientCertificateDraft { Certificate =
        // 1200 characters, Key = *** }". A member added to the record is printed only if it is
        // added here.
        builder.Append($"Certificate = {Certificate.Length} characters, Key = ***");
        // Returning true makes ToString put a space before the closing brace.
        return true;
    }
#pragma warning restore CA1034
}

/// <summary>
///   <para>What an attempt to sign a user in to an Azure tenant finished as.</para>
/// </summary>
public sealed record AzureSignInResult
{
    /// <summary>
    ///   <para>Gets the result of an attempt that signed the user in.</para>
    /// </summary>
    public static AzureSignInResult SignedIn {
        // One shared instance serves every success. It is immutable, so a with-expression copies
        // it and never changes it. Its Refusal stays null.
        get;
    } = new() { Outcome = AzureSignInOutcome.SignedIn };

    /// <summary>
    ///   <para>Gets the result of an attempt the user cancelled.</para>
    /// </summary>
    public static AzureSignInResult Cancelled {
        get;
    } = new() { Outcome = AzureSignInOutcome.Cancelled };

    /// <summary>
    ///   <para>
    ///     Creates a result refused with <paramref name="detail"/> naming why the user
    ///     could not be signed in.
    ///   </para>
    /// </summary>
    /// <param name="detail">What was said about why the user could not be signed in.</param>
    /// <returns>The result.</returns>
    public static AzureSignInResult Refused(string detail) =>
        new()
        {
            Outcome = AzureSignInOutcome.Refused,
            Refusal = ConnectionRefusal.Other("AzureSignInFailed", detail),
        };

    /// <summary>
    ///   <para>Gets what the attempt finished as.</para>
    /// </summary>
    public required AzureSignInOutcome Outcome {
        get;
        init;
    }

    /// <summary>
    ///   <para>
    ///     Gets why the attempt was refused, or <see langword="null"/> when it was not refused.
    ///   </para>
    /// </summary>
    public ConnectionRefusal? Refusal {
        // Refused always fills this with the code AzureSignInFailed. The shared SignedIn and
        // Cancelled results leave it null.
        get;
        init;
    }
}

/// <summary>
///   <para>The text of a PEM file the user picked: some text, or a refusal to give any.</para>
/// </summary>
public sealed record CertificateFileReading
{
    /// <summary>
    ///   <para>Gets the file's text; when <see cref="Refusal"/> is set it is empty.</para>
    /// </summary>
    public string Pem {
        get;
        init;
    } = string.Empty;

    /// <summary>
    ///   <para>
    ///     Gets <see langword="null"/> when <see cref="Pem"/> holds the file's text, or the
    ///     reason the file could not be read.
    ///   </para>
    /// </summary>
    public CertificateFileRefusal? Refusal {
        // Nothing in this type ties Refusal to Pem, so check Refusal before using the text.
        get;
        init;
    }
}
