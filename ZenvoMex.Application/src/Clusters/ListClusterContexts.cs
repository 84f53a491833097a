using Jalronor.Sdk.Application.Queries;

namespace ZenvoMex.Application.Clusters;

using ZenvoMex.Contracts.Clusters;

/// <summary>Reads the kubeconfig and the contexts it declares, so a user can pick one to open.</summary>
/// <example>
/// <code><![CDATA[
/// var listed = await dispatcher.QueryAsync(new ListClusterContexts(), cancellationToken);
/// ]]></code>
/// </example>
///
/// <returns>Every context the files declare, or what is wrong with them if they cannot be read at all.</returns>
public sealed record ListClusterContexts : IQuery<ClusterContextList>
{
}
