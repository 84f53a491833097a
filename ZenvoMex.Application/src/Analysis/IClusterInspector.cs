using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Counts what a namespace holds - the resources the analysis service looks at.
///
/// A port rather than the reads themselves: the service that reads every one of those kinds is the analysis task's
/// (`analysis-service.md` "Analysis itself runs inside the service") - a call into it when it exists, the cluster's reads when it does not.
/// </summary>
public interface IClusterInspector
{
    /// <summary>Counts what the namespace holds now</summary>
    /// <param name="context">The context's name</param>
    /// <param name="namespace">The namespace - empty across all of them</param>
    /// <param name="cancellationToken">Whether to stop - the namespace list screen and the page each count on demand, and each can be left before they answer</param>
    /// <returns>What the namespace holds - the same shape whether a service reads it or the cluster's reads do</returns>
    Task<ClusterInspection> InspectAsync(string context, string? @namespace, CancellationToken cancellationToken);
}
