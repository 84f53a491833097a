using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Composition;
using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Writes off a rule of the cluster.
/// </summary>
[ProjectCommand]
public sealed record IgnoreRule : ICommand
{
    /// <summary>The cluster the rule belongs to.</summary>
    public required string Context { get; init; }

    /// <summary>The rule to write off.</summary>
    public required string Rule { get; init; }
}

/// <summary>
/// Writes one off — next to what a person has confirmed of the cluster, and
/// dated now.
/// </summary>
internal sealed class IgnoreRuleHandler(
    IAnalysisSuppressionsStore store,
    TimeProvider time) : ICommandHandler<IgnoreRule>
{
    /// <summary>
    /// Leaving Resource unset makes the suppression cover the whole rule, every resource it finds
    /// in this cluster.
    /// </summary>
    public Task HandleAsync(IgnoreRule command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var suppression = new FindingSuppression
        {
            Rule = command.Rule,
            At = time.GetUtcNow()
        };
        // Added alongside the cluster's other suppressions through the store's change, not
        // overwriting them.
        return store.ChangeAsync(command.Context, suppressions => suppressions.With(suppression), cancellationToken);
    }
}
