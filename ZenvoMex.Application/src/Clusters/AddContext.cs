/*
 * Adds a drafted kubeconfig context by reading the existing declarations, checking the new context
 * against the files read, and then writing it through the same writer. Any failure from reading,
 * checking or writing returns a ContextChange holding a refusal instead of throwing. On success,
 * the change carries the context's name.
 */
using ZenvoMex.Contracts.Clusters;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace ZenvoMex.Application.Clusters;

public sealed record AddContext : ICommand<ContextChange>
{
    public required ContextDraft Context { get; init; }
}

internal sealed class AddContextHandler(IKubeconfigWriter writer) : ICommandHandler<AddContext, ContextChange>
{
    public async Task<ContextChange> HandleAsync(AddContext command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var reading = await writer.ReadDeclarationsAsync(cancellationToken);
        if (reading.Outcome.Error is { } readError)
        {
            return Refused(readError);
        }

        var context = NewContexts.Of(command.Context);
        // The check needs the declarations read above, so the read must succeed before a conflict
        // can be found.
        if (context.CheckAgainst(reading.Files).Error is { } taken)
        {
            return Refused(taken);
        }

        if (await writer.AddAsync(context, cancellationToken) is { Error: { } error })
        {
            return Refused(error);
        }

        return new ContextChange { Name = context.Name };
    }

    /// <summary>
    /// All three failure paths share this one mapping into a refusal.
    /// </summary>
    private static ContextChange Refused(Jalronor.Sdk.Domain.Error error) =>
        new() { Refusal = ContextRefusals.Of(error) };
}
