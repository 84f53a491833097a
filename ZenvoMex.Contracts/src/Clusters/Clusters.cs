using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Projects;

namespace ZenvoMex.Contracts.Clusters;

/// Everything the desktop can see about the loaded kubeconfig: every
/// context named in it, and why there are none when there are none.
///
/// A sanitised, bounded view. It carries no path: the file was named in
/// the settings, and naming it again would be this text pointing at
/// another machine's directories.
public sealed record ClusterContextList
{
    /// One entry per context, as parsed. Incomplete ones are included:
    /// hiding them would make the window show fewer clusters than the
    /// user's own kubectl does.
    public required IReadOnlyList<ClusterContextView> Contexts { get; init; }

    /// Nothing was configured, or nothing is at the configured path.
    public KubeconfigMissing? Missing { get; init; }

    /// Configured and present, but no context survived parsing. Distinct
    /// from a read failure: the file is bad, which means re-export, not
    /// retry.
    public KubeconfigUnreadable? Unreadable { get; init; }
}

/// One context, as the window shows it.
public sealed record ClusterContextView
{
    /// The name as written in the kubeconfig. This is what kubectl switches
    /// between and the proposed project name.
    public required string Name { get; init; }

    /// The cluster the context is bound to, by name. Tells a second
    /// context for an already-reached cluster apart from a duplicate row.
    public required string Cluster { get; init; }

    /// The API server it reaches. A cluster identity, not a secret.
    public string? Server { get; init; }

    /// <summary>
    /// Required together with Colour, so no row can be constructed without both.
    /// </summary>
    public required string Initials { get; init; }

    public required IdentityColor Colour { get; init; }

    /// Whether this is what kubectl is using right now.
    public bool IsCurrent { get; init; }

    /// The first reason this context cannot be reached, or null when it
    /// can. The reason is carried rather than mirrored as a bool so "why"
    /// cannot drift from "is it".
    public IncompleteReason? Reason { get; init; }

    /// <summary>
    /// Computed from Reason rather than stored, so it is true exactly when a reason is present and
    /// the two cannot drift apart.
    /// </summary>
    public bool IsIncomplete => Reason is not null;
}

/// What the window submits to bring a cluster into reach: the API server,
/// and how its certificate is to be checked.
public sealed record ClusterDraft
{
    /// <summary>
    /// Required, so every draft names a server. The record itself does not check the text, so an
    /// empty string still compiles.
    /// </summary>
    public required string Server { get; init; }

    public string? CertificateAuthority { get; init; }

    /// <summary>
    /// Independent of CertificateAuthority: the record allows either, both or neither, so whatever
    /// reads a draft decides how they combine.
    /// </summary>
    public bool InsecureSkipTlsVerify { get; init; }
}

/// A change of the kubeconfig's current context: the context it names,
/// and why it was refused when it was.
public sealed record ContextChange
{
    /// The context named by the change, when there is one.
    public string? Name { get; init; }

    /// Why the change was refused, or null when it was not.
    public ContextRefusal? Refusal { get; init; }
}
