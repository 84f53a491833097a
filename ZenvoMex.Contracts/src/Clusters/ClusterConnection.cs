using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Projects;

namespace ZenvoMex.Contracts.Clusters;

/// What the cluster provides beyond the contexts it offers: who the user
/// is, the build, and the namespaces.
///
/// A sanitised, bounded view. It carries no kubeconfig path and no
/// credential material.
public sealed record ClusterConnection
{
    /// The kubeconfig context this connection was made through, the kubeconfig's own text. The
    /// validation includes it so the display never has to guess, by matching colours or recomputing
    /// initials, which of two same-coloured connections the one it has in hand reports on.
    public required string Context { get; init; }

    /// <summary>
    /// Two connections can share initials and colour. Compare Context, not these, to tell which
    /// connection a view reports on.
    /// </summary>
    public required string Initials { get; init; }

    /// <summary>
    /// Required alongside Initials, and like them not unique across connections.
    /// </summary>
    public required IdentityColor Colour { get; init; }

    /// <summary>
    /// Version, Server and Platform are required, unlike BuildDate, so every connection carries
    /// them. Their text is taken as given and may be empty.
    /// </summary>
    public required string Version { get; init; }

    public required string Server { get; init; }

    public required string Platform { get; init; }

    /// When the build was made, when the cluster said and the text was
    /// usable. Nothing is derived from it; it is what the build command
    /// reported, in time the cluster reported it.
    public DateTimeOffset? BuildDate { get; init; }

    /// Namespace names, sorted.
    public required IReadOnlyList<string> Namespaces { get; init; }

    /// The namespace to select first: the kubeconfig context's own, when
    /// the cluster has one and it appears in the view; otherwise the first
    /// displayed namespace, which is already the user's namespace when one
    /// is among them. Empty only when the cluster provides no namespaces.
    public required string InitialNamespace { get; init; }

    /// Whether the namespace the kubeconfig context asked for survived
    /// discovery. False means the user's requested namespace went missing
    /// between the content switch and this view, and the window says so
    /// rather than leaving an unexplained alternate default.
    public bool NamespaceKept { get; init; }

    /// Whether discovery skipped a line of its output. True means a
    /// malformed line was skipped, and the user's own namespaces may have
    /// been among them: the window offers "My namespaces" only when this is
    /// false, so it never performs a narrower fetch on the strength of
    /// unmatched text.
    public bool NamespacesArePartial { get; init; }
}
