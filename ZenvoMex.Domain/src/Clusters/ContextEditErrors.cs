using System;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Clusters;

/// <summary>The errors touching the names of a context and the file they are filed in.</summary>
public static class ContextEditErrors
{
    /// <summary>The code given when a context would have no name.</summary>
    public const string EmptyNameCode = "context.empty-name";
    /// <summary>The code given when the file already holds a context of that name.</summary>
    public const string DuplicateNameCode = "context.duplicate-name";
    /// <summary>The code given when a context points at a cluster the file does not declare.</summary>
    public const string UnknownClusterCode = "context.unknown-cluster";
    /// <summary>The code given when a context points at a user the file does not declare.</summary>
    public const string UnknownUserCode = "context.unknown-user";
    /// <summary>The code given when the file cannot be written.</summary>
    public const string UnwritableCode = "context.unwritable";
    /// <summary>The code given when a path is none of the files of the kubeconfig.</summary>
    public const string UnknownFileCode = "context.unknown-file";

    /// <summary>The code given when a cluster would have no name.</summary>
    public const string EmptyClusterNameCode = "context.empty-cluster-name";
    /// <summary>The code given when the file already holds a cluster of that name.</summary>
    public const string DuplicateClusterCode = "context.duplicate-cluster";
    /// <summary>The code given when the address of a cluster is not an absolute address of HTTPS.</summary>
    public const string InvalidServerCode = "context.invalid-server";
    /// <summary>The code given when the certificate of the authority given does not read as a certificate.</summary>
    public const string UnreadableAuthorityCode = "context.unreadable-authority";

    /// <summary>The code given when a user would have no name.</summary>
    public const string EmptyUserNameCode = "context.empty-user-name";
    /// <summary>The code given when the file already holds a user of that name.</summary>
    public const string DuplicateUserCode = "context.duplicate-user";
    /// <summary>The code given when a user has neither a token nor a certificate of the client.</summary>
    public const string EmptyTokenCode = "context.empty-token";

    /// <summary>The error of a context that would have no name.</summary>
    /// <returns>The error.</returns>
    public static Error EmptyName() => new() { Code = EmptyNameCode, Message = "A context needs a name." };

    /// <summary>The error of a file already holding a context of that name.</summary>
    /// <param name="name">The name of the context.</param>
    /// <returns>The error.</returns>
    public static Error DuplicateName(string name) => Named(DuplicateNameCode, name, $"A context named '{name}' exists already.");

    /// <summary>The error of a context pointing at a cluster the file declares not.</summary>
    /// <param name="cluster">The name of the cluster.</param>
    /// <returns>The error.</returns>
    public static Error UnknownCluster(string cluster) => Named(UnknownClusterCode, cluster, $"The file declares no cluster named '{cluster}'.");

    /// <summary>The error of a context pointing at a user the file declares not.</summary>
    /// <param name="user">The name of the user.</param>
    /// <returns>The error.</returns>
    public static Error UnknownUser(string user) => Named(UnknownUserCode, user, $"The file declares no user named '{user}'.");

    /// <summary>The error of a file that cannot be written.</summary>
    /// <param name="path">The path of the file.</param>
    /// <param name="message">What the file system said.</param>
    /// <returns>The error.</returns>
    public static Error Unwritable(string path, string message)
    {
        // The path is the error's only subject, so it must not be blank. The message may be empty
        // but not null.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(message);
        // Unlike the other errors here, the message is the file system's own words, not a fixed
        // sentence.
        return new Error { Code = UnwritableCode, Message = message, Subjects = [path] };
    }

    /// <summary>The error of a path that is none of the files of the kubeconfig.</summary>
    /// <param name="path">The path asked for.</param>
    /// <returns>The error.</returns>
    public static Error UnknownFile(string path) => Named(UnknownFileCode, path, $"'{path}' is none of the files of the kubeconfig.");

    /// <summary>The error of a cluster that would have no name.</summary>
    /// <returns>The error.</returns>
    public static Error EmptyClusterName() => new() { Code = EmptyClusterNameCode, Message = "A cluster needs a name." };

    /// <summary>The error of a file already holding a cluster of that name.</summary>
    /// <param name="cluster">The name of the cluster.</param>
    /// <returns>The error.</returns>
    public static Error DuplicateCluster(string cluster) => Named(DuplicateClusterCode, cluster, $"A cluster named '{cluster}' exists already.");

    /// <summary>The error of a location that is not absolute of a network scheme.</summary>
    /// <param name="server">The location written.</param>
    /// <returns>The error.</returns>
    public static Error InvalidServer(string server) => Named(InvalidServerCode, server, $"'{server}' is not an absolute address of HTTPS.");

    /// <summary>The error of a certificate of the authority that is no certificate.</summary>
    /// <returns>The error.</returns>
    public static Error UnreadableAuthority() => new() { Code = UnreadableAuthorityCode, Message = "The certificate of the authority does not read as a certificate in PEM." };

    /// <summary>The error of a user that would have no name.</summary>
    /// <returns>The error.</returns>
    public static Error EmptyUserName() => new() { Code = EmptyUserNameCode, Message = "A user needs a name." };

    /// <summary>The error of a file already holding a user of that name.</summary>
    /// <param name="user">The name of the user.</param>
    /// <returns>The error.</returns>
    public static Error DuplicateUser(string user) => Named(DuplicateUserCode, user, $"A user named '{user}' exists already.");

    /// <summary>The error of a user authenticating by a credential that is none.</summary>
    /// <param name="user">The name of the user.</param>
    /// <returns>The error.</returns>
    public static Error EmptyToken(string user) => Named(EmptyTokenCode, user, $"The user '{user}' needs a token or a certificate of the client.");

    /// <summary>
    /// Every error built here carries exactly one subject: the name, path or address it is about.
    /// Errors with nothing to name, such as EmptyName, are built directly without a subject.
    /// </summary>
    private static Error Named(string code, string subject, string message)
    {
        // Callers have already built the message, where a null subject reads as an empty string.
        // The throw still keeps that error from being returned.
        ArgumentNullException.ThrowIfNull(subject);
        // The subject is stored as passed, untrimmed, so it matches what was checked.
        return new Error { Code = code, Message = message, Subjects = [subject] };
    }
}
