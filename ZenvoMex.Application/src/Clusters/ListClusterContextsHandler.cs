/*
 * Turns a kubeconfig reading into the list a user picks a context from. HandleAsync reads through
 * the injected IKubeconfig. Each of the two known failure codes becomes an empty list carrying
 * what went wrong, and any other code throws. On success the contexts are sorted and each is
 * reshaped by View into its contract form.
 */
namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Domain.Clusters;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;

/// <summary>Serves <see cref="ListClusterContexts" />.</summary>
internal sealed class ListClusterContextsHandler : IQueryHandler<ListClusterContexts, ClusterContextList>
{
    private IKubeconfig _kubeconfig;

    public ListClusterContextsHandler(
        IKubeconfig kubeconfig
    )
    {
        _kubeconfig = kubeconfig;
    }

    /// <summary>Begins with the contexts alphabetically, so the list does not move every time it is asked for.</summary>
    public async Task<ClusterContextList> HandleAsync(
        ListClusterContexts query,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(query);

        var reading = await _kubeconfig.ReadAsync(cancellationToken);
        var error = reading.Outcome.Error;
        
        // A failed reading carries no contexts, so nothing is lost by answering with the error
        // alone.
        if (error is not null)
        {
            // The unreadable case calls Single, so that error must name exactly one subject, the
            // path, or this throws.
            return error.Code switch
            {
                "kubeconfig.missing" => new ClusterContextList
                {
                    Contexts = Array.Empty<ClusterContextView>(),
                    Missing = new KubeconfigMissing
                    {
                        SearchedPaths = error.Subjects.ToArray()
                    }
                },
                "kubeconfig.unreadable" => new ClusterContextList
                {
                    Contexts = Array.Empty<ClusterContextView>(),
                    Unreadable = new KubeconfigUnreadable
                    {
                        Path = error.Subjects.Single(),
                        Message = error.Message
                    }
                },
                _ => throw new InvalidOperationException($"The kubeconfig failed with '{error.Code}', which is no failure of {nameof(KubeconfigErrors)}.")
            };
        }

        // Case-insensitive order comes first, and the ordinal pass breaks ties between names that
        // differ only in case. For example, "dev", "Dev" and "alpha" come out as alpha, Dev, dev,
        // because 'D' sorts before 'd' ordinally.
        return new ClusterContextList
        {
            Contexts = reading.Contexts
                .OrderBy(context => context.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(context => context.Name, StringComparer.Ordinal)
                .Select(View)
                .ToArray()
        };
    }

    /// <summary>Present, so no client has to open a file it has not been asked to.</summary>
    private static ClusterContextView View(
        ClusterContext context)
    {
        // Colour is matched by member name, so every domain colour needs a same-named
        // IdentityColor or Enum.Parse throws. A missing cluster keeps the Cluster kind, and every
        // other missing kind becomes User.
        return new ClusterContextView
        {
            Name = context.Name,
            Cluster = context.Cluster,
            Server = context.Server,
            Initials = context.Initials,
            Colour = Enum.Parse<IdentityColor>(context.Colour.ToString()),
            IsCurrent = context.IsCurrent,
            Reason = context.Missing is null
                ? null
                : context.Missing.Kind is MissingReferenceKind.Cluster
                    ? new IncompleteReason { Kind = IncompleteReasonKind.Cluster, Name = context.Missing.Name }
                    : new IncompleteReason { Kind = IncompleteReasonKind.User, Name = context.Missing.Name }
        };
    }
}
