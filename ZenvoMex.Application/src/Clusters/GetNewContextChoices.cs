using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// This query reads, from every declared kubeconfig file, the
/// contexts, clusters and users a new context could name, and the
/// files it could be written to.
/// </summary>
public sealed record GetNewContextChoices : IQuery<NewContextChoicesReading>
{
}

internal sealed class GetNewContextChoicesHandler(IKubeconfigWriter writer)
    : IQueryHandler<GetNewContextChoices, NewContextChoicesReading>
{
    public async Task<NewContextChoicesReading> HandleAsync(GetNewContextChoices query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var reading = await writer.ReadDeclarationsAsync(cancellationToken);
        // Any read error refuses the whole reading, so no partial choices are returned.
        if (reading.Outcome.Error is { } error)
        {
            return new NewContextChoicesReading { Refusal = ContextRefusals.Of(error) };
        }

        var files = reading.Files;
        return new NewContextChoicesReading
        {
            Choices = new()
            {
                Contexts = [.. files.SelectMany(file => file.Contexts).Distinct(StringComparer.Ordinal)],
                Clusters = [.. files.SelectMany(file => file.Clusters).Distinct(StringComparer.Ordinal)],
                Users = [.. files.SelectMany(file => file.Users).Distinct(StringComparer.Ordinal)],
                Files = [.. files.Select(file => file.Path)],
            },
        };
    }
}
