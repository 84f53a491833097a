namespace ZenvoMex.Contracts.Analysis;

/// <summary>
/// The section a finding is listed under. The members mirror the domain's by name.
/// </summary>
public enum FindingCategory
{
    Failure,
    Reliability,
    Recommendation,
}
