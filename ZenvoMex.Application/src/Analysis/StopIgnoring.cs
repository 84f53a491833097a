using ZenvoMex.Contracts.Analysis;
using ZenvoMex.Domain.Analysis;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Puts a finding back - removes the entry the operator made to have it disregarded, through the store's own write so nothing else the file holds is overwritten.
///
/// Takes the suppression entry itself rather than the finding it stands for, because what is put back is the entry. Removing an entry that is not there is not an error - the operator may already have put the resource back by editing the file.
/// </summary>
public sealed record StopIgnoring : ICommand
{
    /// <summary>The context the entry is filed under</summary>
    public required string Context { get; init; }

    /// <summary>The entry - rule, and which resource it stands for</summary>
    public required FindingSuppressionView Suppression { get; init; }
}

internal sealed class StopIgnoringHandler : ICommandHandler<StopIgnoring>
{
    private readonly IAnalysisSuppressionsStore _store;

    public StopIgnoringHandler(IAnalysisSuppressionsStore store)
    {
        _store = store;
    }

    public Task HandleAsync(StopIgnoring command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var suppression = command.Suppression;
        // Without both a kind and a name, the entry stands for the rule alone, and a null resource
        // is passed. The namespace may stay null for cluster-scoped resources.
        var resource = suppression.Kind is null || suppression.Name is null
            ? null
            : new SuppressedResource { Kind = suppression.Kind, Namespace = suppression.Namespace, Name = suppression.Name };
        // The change only removes the entry from the copy it is given, and the store writes the
        // whole record back.
        return _store.ChangeAsync(
            command.Context,
            suppressions => suppressions.Without(suppression.Rule, resource),
            cancellationToken);
    }
}
