namespace ZenvoMex.Domain.Recommendations;

/// <summary>Whether a container had enough history to produce a recommendation at all.</summary>
public enum RecommendationOutcome
{
    /// <summary>A recommendation was produced.</summary>
    Recommended,
    /// <summary>The container has not run for long enough to advise on.</summary>
    InsufficientHistory,
}
