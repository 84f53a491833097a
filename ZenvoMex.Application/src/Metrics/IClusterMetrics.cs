namespace ZenvoMex.Application.Metrics;

/// <summary>Reads what a namespace uses now (<c>MAIN.md</c> "Required Data")</summary>
public interface IClusterMetrics
{
    /// <summary>Reads the current usage</summary>
    /// <param name="context">The context's name</param>
    /// <param name="namespace">The namespace - empty across all of them</param>
    /// <param name="cancellationToken">Whether to stop reading</param>
    Task<UsageReading> ReadAsync(string context, string? @namespace, CancellationToken cancellationToken);
}
