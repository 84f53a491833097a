using ZenvoMex.Application.Clusters;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// The kinds each cluster serves: the built-in kinds, and the custom kinds its definitions declare, kept per context
/// and moved on by the watch of the definitions.
/// </summary>
/// <remarks>
/// A context whose definitions cannot be listed (forbidden, or not served) is stopped: it keeps the built-in kinds,
/// and there is nothing to watch. Each change of a context's kinds counts up <see cref="ChangesOf"/>.
/// </remarks>
internal sealed class ClusterKinds(IClusterGateway gateway)
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, Kept> _kept = new(StringComparer.Ordinal);

    /// <summary>The kinds of the context, the built-in ones first; only the built-in ones without a context or before
    /// its definitions are read.</summary>
    public IReadOnlyList<ResourceKind> Of(string? context)
    {
        lock (_gate)
        {
            return context is not null && _kept.TryGetValue(context, out var kept)
                ? [.. ResourceKinds.All, .. kept.Custom.Values.OrderBy(kind => kind.Name, StringComparer.Ordinal)]
                : ResourceKinds.All;
        }
    }

    /// <summary>The kind of the context with the name given, reading its definitions first when they were not read.</summary>
    public async Task<ResourceKind?> FindAsync(string context, string kind, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kind);
        if (Named(context, kind) is { } found)
        {
            return found;
        }

        await KeepAsync(context, cancellationToken);
        return Named(context, kind);
    }

    /// <summary>Reads the context's definitions, unless they are kept already.</summary>
    public async Task KeepAsync(string context, CancellationToken cancellationToken)
    {
        if (!KeptOf(context).Held)
        {
            await RefreshAsync(context, cancellationToken);
        }
    }

    /// <summary>Whether the context's kinds are kept, whether its definitions cannot be listed, and the version to
    /// watch them from.</summary>
    public (bool Held, bool Stopped, string? Token) KeptOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);
        lock (_gate)
        {
            return _kept.TryGetValue(context, out var kept) ? (true, kept.Stopped, kept.Token) : (false, false, null);
        }
    }

    /// <summary>Lists the context's definitions again and keeps the kinds they declare.</summary>
    /// <returns>The listing, whose outcome says whether the definitions were read.</returns>
    public async Task<ResourceListing> RefreshAsync(string context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(context);
        var listing = await gateway.ListAsync(context, ResourceKinds.CustomResourceDefinitions, null, null, cancellationToken);
        lock (_gate)
        {
            var stops = listing.Outcome.Error is { Code: ResourceErrors.ForbiddenCode or ResourceErrors.NotServedCode };
            if (!_kept.TryGetValue(context, out var kept))
            {
                // A cluster that did not answer is not held, so the next ask reads it again.
                if (listing.Outcome.IsFailure && !stops)
                {
                    return listing;
                }

                kept = _kept[context] = new Kept();
            }

            if (listing.Outcome.IsFailure)
            {
                // A refusal that asking again will not change stops the watch; a cluster that did not answer keeps
                // what it had.
                kept.Stopped = stops;
                kept.Token = null;
                return listing;
            }

            var custom = listing.Items.OfType<DefinitionSnapshot>()
                .ToDictionary(definition => definition.Name, ResourceKinds.Of, StringComparer.Ordinal);
            if (!Same(kept.Custom, custom))
            {
                kept.Custom = custom;
                kept.Changes++;
            }

            kept.Stopped = false;
            kept.Token = listing.Version;
        }

        return listing;
    }

    /// <summary>How many times the context's kinds have changed.</summary>
    public long ChangesOf(string context)
    {
        ArgumentNullException.ThrowIfNull(context);
        lock (_gate)
        {
            return _kept.TryGetValue(context, out var kept) ? kept.Changes : 0;
        }
    }

    /// <summary>Applies one event of the watch of the context's definitions.</summary>
    /// <returns>Whether the event was one of the kept kinds' events: an addition, change, deletion or bookmark.</returns>
    public bool Apply(string context, ResourceEvent observed)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(observed);
        lock (_gate)
        {
            if (!_kept.TryGetValue(context, out var kept))
            {
                return false;
            }

            switch (observed.Kind)
            {
                case ResourceEventKind.Added or ResourceEventKind.Modified when observed.Snapshot is DefinitionSnapshot definition:
                    var kind = ResourceKinds.Of(definition);
                    if (!kept.Custom.TryGetValue(definition.Name, out var was) || was != kind)
                    {
                        kept.Custom = new(kept.Custom, StringComparer.Ordinal) { [definition.Name] = kind };
                        kept.Changes++;
                    }
                    break;
                case ResourceEventKind.Deleted when observed.Snapshot is { } gone:
                    if (kept.Custom.ContainsKey(gone.Name))
                    {
                        var left = new Dictionary<string, ResourceKind>(kept.Custom, StringComparer.Ordinal);
                        left.Remove(gone.Name);
                        kept.Custom = left;
                        kept.Changes++;
                    }
                    break;
                case ResourceEventKind.Bookmark:
                    break;
                default:
                    return false;
            }

            kept.Token = observed.Version ?? kept.Token;
            return true;
        }
    }

    private ResourceKind? Named(string context, string kind) =>
        Of(context).FirstOrDefault(each => string.Equals(each.Name, kind, StringComparison.Ordinal));

    private static bool Same(Dictionary<string, ResourceKind> before, Dictionary<string, ResourceKind> after) =>
        before.Count == after.Count
        && before.All(each => after.TryGetValue(each.Key, out var kind) && kind == each.Value);

    /// <summary>One context's custom kinds, by the name of the definition that declares each.</summary>
    private sealed class Kept
    {
        public Dictionary<string, ResourceKind> Custom { get; set; } = new(StringComparer.Ordinal);

        public bool Stopped { get; set; }

        public string? Token { get; set; }

        public long Changes { get; set; }
    }
}
