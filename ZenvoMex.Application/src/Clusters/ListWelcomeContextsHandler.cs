namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Contracts.Clusters;

using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;

using System.Globalization;

/// <summary>Serves <see cref="ListWelcomeContexts" />.</summary>
internal sealed class ListWelcomeContextsHandler
    : IQueryHandler<ListWelcomeContexts, WelcomeContexts>
{
    private readonly IDispatcher _dispatcher;

    public ListWelcomeContextsHandler(
        IDispatcher dispatcher
    )
    {
        ArgumentNullException.ThrowIfNull(dispatcher);

        _dispatcher = dispatcher;
    }

    /// <summary>Reads the file only when the caller has not, since Telnerix.App asks every time the list appears.</summary>
    public async Task<WelcomeContexts> HandleAsync(
        ListWelcomeContexts query,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(query);

        // The dispatcher is only asked when no listing came in, so a caller passing Listed avoids
        // a second file read.
        var listed = query.Listed
            ?? await _dispatcher.QueryAsync(
                new ListClusterContexts(),
                cancellationToken)
                .ConfigureAwait(false);

        // Checked after the read too, because a supplied listing skips the awaited call that would
        // otherwise observe cancellation.
        cancellationToken.ThrowIfCancellationRequested();

        var entries = new List<ProjectEntry>(listed.Contexts.Count);
        string? current = null;
        var selectedStillThere = false;

        foreach (var context in listed.Contexts)
        {
            // The first context marked current wins; later ones marked current are ignored.
            if (context.IsCurrent && current is null)
            {
                current = context.Name;
            }

            // Checked against every context, not just the ones the search keeps, so a filtered-out
            // selection still stays selected. Compared ordinally, so a differently cased name does
            // not count.
            selectedStillThere = selectedStillThere
                || string.Equals(context.Name, query.Selected, StringComparison.Ordinal);

            if (Kept(context, query.Search))
            {
                entries.Add(EntryOf(context, query.Words));
            }
        }

        // The previous selection wins while it is still declared; otherwise the kubeconfig's
        // current context, or none.
        var selected = selectedStillThere ? query.Selected : current;
        var lines = ProjectListLines.Of(
            SavedProjectShelves<ProjectEntry>.LooseOnly(entries),
            null,
            selected is null ? null : ProjectListSelection.OfProject(selected));

        // The count is of kept entries only, after the search filter.
        return new WelcomeContexts(listed, lines, entries.Count, selected);
    }

    /// <summary>Case-insensitively, over the lines that hide the ones that do not match.</summary>
    private static bool Kept(ClusterContextView context, string search)
    {
        // An empty search keeps everything; a context with no server is matched on name and
        // cluster only.
        return search.Length == 0
            || context.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
            || context.Cluster.Contains(search, StringComparison.OrdinalIgnoreCase)
            || context.Server?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// The context as a line, where the cluster it points at goes when it exists: the one thing in
    /// the kubeconfig that tells a developer which environment they are about to open.
    /// </summary>
    private static ProjectEntry EntryOf(
        ClusterContextView context, WelcomeContextWords words)
    {
        return new ProjectEntry
        {
            Id = context.Name,
            Name = context.Name,
            Initials = context.Initials,
            Color = context.Colour,
            Detail = WhereOf(context, words)
        };
    }

    /// <summary>Where the context points, with what went missing shown rather than marked.</summary>
    private static string WhereOf(
        ClusterContextView context, WelcomeContextWords words)
    {
        // A missing reference takes precedence over the server, so an incomplete context shows
        // what is missing instead of where it points; with neither, just the cluster name.
        return context.Reason switch
        {
            { Kind: IncompleteReasonKind.Cluster } reason =>
                Said(words.Path, context.Cluster, Said(words.MissingCluster, reason.Name)),
            { } reason =>
                Said(words.Path, context.Cluster, Said(words.MissingUser, reason.Name)),
            _ when context.Server is not null =>
                Said(words.Path, context.Cluster, context.Server),
            _ => context.Cluster
        };
    }

    /// <summary>Named, as everything else a user reads is.</summary>
    private static string Said(
        string format,
        params object[] names)
    {
        // The words are user-facing format strings, so the current culture formats them; a format
        // with more placeholders than names throws.
        return string.Format(
            CultureInfo.CurrentCulture,
            format,
            names);
    }
}
