namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// Values are numbered explicitly so stored or sent numbers keep their meaning if members move.
/// </summary>
public enum FindingCategory
{
    /// <summary>Failure or Availability.</summary>
    Failure = 0,

    /// <summary>Reliability.</summary>
    Reliability = 1,

    /// <summary>Recommendation.</summary>
    Recommendation = 2,
}
