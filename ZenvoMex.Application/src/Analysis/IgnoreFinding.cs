using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Composition;
using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Writes off a resource's trouble of one rule.
/// </summary>
[ProjectCommand]
public sealed record IgnoreFinding : ICommand
{
    /// <summary>The cluster the finding belongs to.</summary>
    public required string Context { get; init; }

    /// <summary>The rule of the finding.</summary>
    public required string Rule { get; init; }

    /// <summary>The kind of the resource the finding names.</summary>
    public required string Kind { get; init; }

    /// <summary>The namespace of the resource; empty for a resource of the cluster.</summary>
    public string? Namespace { get; init; }

    /// <summary>The name of the resource.</summary>
    public required string Name { get; init; }
}

/// <summary>
/// Writes one off — next to what a person has confirmed of the cluster, and
/// dated now.
/// </summary>
internal sealed class IgnoreFindingHandler(
    IAnalysisSuppressionsStore store,
    TimeProvider time) : ICommandHandler<IgnoreFinding>
{
    /// <summary>
    /// Each call adds one suppression keyed by rule, kind, namespace and name; whether a repeat
    /// replaces or duplicates an earlier one is decided by With.
    /// </summary>
    public Task HandleAsync(IgnoreFinding command, CancellationToken cancellationToken)
    {
        // A null command is refused before the store is touched.
        ArgumentNullException.ThrowIfNull(command);
        var suppression = new FindingSuppression
        {
            Rule = command.Rule,
            Resource = new SuppressedResource
            {
                Kind = command.Kind,
                Namespace = command.Namespace,
                Name = command.Name
            },
            At = time.GetUtcNow()
        };
        // The change is applied through the store's own read-modify-write for the cluster, so the
        // new suppression joins the existing ones rather than replacing the set.
        return store.ChangeAsync(command.Context, suppressions => suppressions.With(suppression), cancellationToken);
    }
}
