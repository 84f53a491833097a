using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jalronor.Sdk.Domain;
using Error = Jalronor.Sdk.Domain.Error;

namespace ZenvoMex.Domain.Clusters;

/// <summary>
/// A context being introduced to one kubeconfig file.
///
/// Its cluster and its user may each be declared already, or arrive with it; the context
/// itself is always new.
///
/// <remarks>
/// This carries the <see cref="Token"/> it is about to write down; handle it with the same
/// care as the token itself. <see cref="ToString"/> marks whether it is set and never shows
/// its contents.
/// </remarks>
/// </summary>
public sealed record NewContext {
    /// <summary>
    /// The context to write.
    /// </summary>
    public required string Name {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The cluster the context points at. A name already declared, or one that arrives with
    /// <see cref="NewCluster"/>.
    /// </summary>
    public required string Cluster {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The cluster to declare alongside the context, under <see cref="Cluster"/>; <c>null</c>
    /// when that cluster is already declared. Some and <see cref="Token"/> introduce both
    /// halves at once.
    /// </summary>
    public NewCluster? NewCluster {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The user the context acts as. A name already declared, or one that arrives with
    /// <see cref="Token"/> or <see cref="ClientCertificate"/>.
    /// </summary>
    public required string User {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The bearer token written down under <see cref="User"/>; <c>null</c> when <see cref="User"/> is
    /// already declared. Some and <see cref="NewCluster"/> introduce both halves at once.
    /// </summary>
    public string? Token {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The client certificate and its key written down under <see cref="User"/>.
    ///
    /// <c>null</c> when the user is already declared, or when it takes none.
    /// </summary>
    public NewClientCertificate? ClientCertificate {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// Whether the context declares its user: it writes a <c>token</c> or a client
    /// certificate down.
    /// </summary>
    public bool DeclaresTheUser => Token is not null || ClientCertificate is not null;

    /// <summary>
    /// The namespace the context defaults to, or <c>null</c> when it defaults to none.
    /// </summary>
    public string? Namespace {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The kubeconfig file the context goes into, named by its path.
    /// </summary>
    public required string File {
        get => field;
        init => field = value;
    }

    /// <summary>
    /// The context with the whitespace an input tends to leave around each name removed, and
    /// with an empty namespace read as none at all.
    ///
    /// A blank token is trimmed to empty rather than dropped, so it is refused instead of
    /// being taken for a user already declared.
    /// </summary>
    public NewContext Trimmed() => this with {
        Name = Name.Trim(),
        Cluster = Cluster.Trim(),
        NewCluster = NewCluster?.Trimmed(),
        User = User.Trim(),
        Token = Token?.Trim(),
        Namespace = string.IsNullOrWhiteSpace(Namespace) ? null : Namespace.Trim()
    };

    /// <summary>
    /// Whether the context may be written as it stands: its name is new to every file in
    /// <paramref name="files"/>, the file named by <see cref="File"/> is among them, and its
    /// cluster and user pass <see cref="CheckTheCredentialsAgainst"/>.
    ///
    /// Trims the context first: one typed or imported with surrounding whitespace must name
    /// what it names, not a lookalike.
    /// </summary>
    public Jalronor.Sdk.Domain.Result CheckAgainst(
        IReadOnlyList<KubeconfigDeclarations> files
    ) {
        // A null list throws instead of returning a failure.
        ArgumentNullException.ThrowIfNull(files);

        // Every check below reads this trimmed copy, and the record itself is left as it was.
        NewContext context = Trimmed();
        // A name of only whitespace reaches this check as empty.
        if (context.Name.Length == 0) {
            return Jalronor.Sdk.Domain.Result.Failure(
                ContextEditErrors.EmptyName()
            );
        }

        // The name must be new to every file, not only the target one, and "Prod" and "prod" count
        // as different names.
        if (files.Any(file => file.Contexts.Contains(context.Name, StringComparer.Ordinal))) {
            return Jalronor.Sdk.Domain.Result.Failure(
                ContextEditErrors.DuplicateName(context.Name)
            );
        }

        // The path must match a listed path exactly; it is not normalised, so "./a" and "a"
        // differ.
        if (!files.Any(file => string.Equals(file.Path, context.File, StringComparison.Ordinal))) {
            return Jalronor.Sdk.Domain.Result.Failure(
                ContextEditErrors.UnknownFile(context.File)
            );
        }

        // This trims again, which changes nothing because trimming twice gives the same result.
        return context.CheckTheCredentialsAgainst(files);
    }

    /// <summary>
    /// Whether <see cref="Cluster"/> and <see cref="User"/> may be written as they stand,
    /// against <paramref name="files"/>: each new one only when no file declares it yet, and
    /// each existing one only when some file declares it.
    /// </summary>
    public Jalronor.Sdk.Domain.Result CheckTheCredentialsAgainst(
        IReadOnlyList<KubeconfigDeclarations> files
    ) {
        ArgumentNullException.ThrowIfNull(files);

        // This method can be called directly, so it trims on its own.
        NewContext context = Trimmed();
        // Names from all files merge into one set, so a cluster or user declared in any file
        // counts as declared.
        HashSet<string> clusters = [.. files.SelectMany(file => file.Clusters)];
        HashSet<string> users = [.. files.SelectMany(file => file.Users)];

        // The cluster is checked before the user, and only the first problem found is reported.
        return context.CheckTheCluster(clusters) is { } problem
            ? Jalronor.Sdk.Domain.Result.Failure(problem)
            : context.CheckTheUser(users) is { } trouble
                ? Jalronor.Sdk.Domain.Result.Failure(trouble)
                : Jalronor.Sdk.Domain.Result.Success();
    }

    /// <summary>
    /// The one problem with <see cref="Cluster"/> against <paramref name="declared"/>, or
    /// <c>null</c> if there is none.
    ///
    /// With no <see cref="NewCluster"/> the cluster is one already declared: the name alone is
    /// checked and the address is not read.
    /// </summary>
    Jalronor.Sdk.Domain.Error? CheckTheCluster(HashSet<string> declared) {
        NewCluster? cluster = NewCluster;
        if (cluster is null) {
            // An existing cluster with an empty name is reported as unknown, not empty.
            return declared.Contains(Cluster) ? null : ContextEditErrors.UnknownCluster(Cluster);
        }

        // An empty name is reported before the duplicate check, so it is never shown as a
        // duplicate.
        if (Cluster.Length == 0) {
            return ContextEditErrors.EmptyClusterName();
        }

        if (declared.Contains(Cluster)) {
            return ContextEditErrors.DuplicateCluster(Cluster);
        }

        // The address is checked before the authority. A null authority is not read, but an empty
        // one is, and it fails as unreadable.
        return !NewCluster.IsAnAddressOfHttps(cluster.Server)
            ? ContextEditErrors.InvalidServer(cluster.Server)
            : cluster.CertificateAuthority is not null
            && !NewCluster.ReadsAsCertificates(cluster.CertificateAuthority)
                ? ContextEditErrors.UnreadableAuthority()
                : null;
    }

    /// <summary>
    /// The one problem with <see cref="User"/> against <paramref name="declared"/>, or
    /// <c>null</c> if there is none.
    ///
    /// Without <see cref="Token"/> or a <see cref="ClientCertificate"/> the user is one
    /// already declared: the name alone is checked.
    /// </summary>
    Jalronor.Sdk.Domain.Error? CheckTheUser(HashSet<string> declared) {
        // An existing user with an empty name is reported as unknown, not empty.
        if (!DeclaresTheUser) {
            return declared.Contains(User) ? null : ContextEditErrors.UnknownUser(User);
        }

        if (User.Length == 0) {
            return ContextEditErrors.EmptyUserName();
        }

        if (declared.Contains(User)) {
            return ContextEditErrors.DuplicateUser(User);
        }

        // A blank token trimmed to empty fails here unless a client certificate comes with it, and
        // the certificate itself is not checked in this method.
        return string.IsNullOrEmpty(Token) && ClientCertificate is null
            ? ContextEditErrors.EmptyToken(User)
            : null;
    }

    /// <summary>
    /// Names everything but the values of <see cref="Token"/> and <see cref="ClientCertificate"/>.
    /// Those never reach a log.
    /// </summary>
    bool PrintMembers(System.Text.StringBuilder builder) {
        // The cluster is written out by its own ToString.
        builder.Append($"{nameof(Name)} = {Name}, " +
            $"{nameof(Cluster)} = {Cluster}, " +
            $"{nameof(NewCluster)} = {NewCluster}, " +
            $"{nameof(User)} = {User}, ");
        // An empty token still prints as "***", because only null counts as unset.
        builder.Append($"{nameof(Token)} = {(Token is null ? "null" : "***")}, ");
        builder.Append(
            $"{nameof(ClientCertificate)} = {(ClientCertificate is null ? "null" : "***")}, " +
            $"{nameof(Namespace)} = {Namespace}, {nameof(File)} = {File}"
        );
        // Returning true tells the record's ToString that members were appended.
        return true;
    }
}
