namespace ZenvoMex.Domain.Resources;

// The Health column vocabulary.
public enum ResourceHealth
{
    /// <summary>
    /// Healthy is value 0, so an unset health shows Healthy, not Neutral.
    /// </summary>
    Healthy,
    Progressing,
    Failing,

    Warning,

    /// <summary>
    /// No health to show.
    /// </summary>
    Neutral,
}
