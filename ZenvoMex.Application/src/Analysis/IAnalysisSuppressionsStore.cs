using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>
/// Where the resources an operator has put outside analysis are kept (`analysis-services.md` "Files and storage").
///
/// Per cluster rather than per client - the choice is about those resources wherever they are reachable from, so it reads the same from every window. Changed through the write of the whole record rather than through a setter on each entry, so there is no moment at which the file holds half a change.
/// </summary>
public interface IAnalysisSuppressionsStore
{
    /// <summary>What is written for the cluster</summary>
    /// <param name="context">The context's name</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    /// <returns>What was written - the empty record when there is no file</returns>
    Task<AnalysisSuppressions> ReadAsync(string context, CancellationToken cancellationToken);

    /// <summary>Reads what is written, hands it to <paramref name="change"/> and writes the result</summary>
    /// <param name="context">The context's name</param>
    /// <param name="change">What to make of the record - working from its own copy of it, so nothing else the file holds is overwritten</param>
    /// <param name="cancellationToken">Whether to stop</param>
    /// <returns>The task</returns>
    Task ChangeAsync(string context, Func<AnalysisSuppressions, AnalysisSuppressions> change, CancellationToken cancellationToken);

    /// <summary>Removes the record for the cluster - removing the context takes what was written for it</summary>
    /// <param name="context">The context's name</param>
    /// <param name="cancellationToken">Whether to stop</param>
    /// <returns>The task</returns>
    Task DeleteAsync(string context, CancellationToken cancellationToken);
}
