namespace ZenvoMex.Contracts.Recommendations;

/// <summary>What a rightsizing came to. The members mirror the domain's by name.</summary>
public enum RecommendationOutcome
{
    Recommended,
    InsufficientHistory,
}
