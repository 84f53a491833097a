using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// This query reads the one context the user should be able to start
/// editing: where its declaration sits, what it is called, and the
/// cluster, user and namespace it points to. A context that cannot be
/// found is returned as a refusal.
/// </summary>
/// <remarks>
/// The contexts, clusters and users of the kubeconfig the context is
/// declared in are read with it, so the editor can offer those names
/// to choose from.
///
/// The path is the one file the context declaration came from; it is
/// returned so the editor knows which file the entry lives in.
/// </remarks>
public sealed record GetContextForEdit : IQuery<EditableContextReading>
{
    public required string Context { get; init; }
}

internal sealed class GetContextForEditHandler(IKubeconfigWriter writer)
    : IQueryHandler<GetContextForEdit, EditableContextReading>
{
    public async Task<EditableContextReading> HandleAsync(GetContextForEdit query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var reading = await writer.FindAsync(query.Context, cancellationToken);
        if (reading.Declaration is not { } declaration)
        {
            // As in the edit handler, a missing declaration is expected to come with an error in
            // the outcome.
            return new EditableContextReading { Refusal = ContextRefusals.Of(reading.Outcome.Error!) };
        }

        var context = declaration.Context;
        var file = declaration.File;
        return new EditableContextReading
        {
            Context = new()
            {
                Name = context.Name,
                Cluster = context.Cluster,
                User = context.User,
                Namespace = context.Namespace,
                Path = file.Path,
                Clusters = [.. file.Clusters.Append(context.Cluster).Distinct(StringComparer.Ordinal)],
                Users = [.. file.Users.Append(context.User).Where(user => user.Length > 0).Distinct(StringComparer.Ordinal)],
                OtherContexts = [.. file.Contexts.Where(name => !string.Equals(name, context.Name, StringComparison.Ordinal))],
            },
        };
    }
}
