namespace ZenvoMex.Domain.Resources;

/// <summary>
/// The age formatter's fixed five-unit ladder — seconds, minutes, hours, days,
/// years.
/// </summary>
public enum AgeUnit
{
    /// <summary>Under a minute.</summary>
    Seconds,

    /// <summary>Under an hour.</summary>
    Minutes,

    /// <summary>Under a day.</summary>
    Hours,

    /// <summary>Under a year.</summary>
    Days,

    /// <summary>A year or more.</summary>
    Years,
}
