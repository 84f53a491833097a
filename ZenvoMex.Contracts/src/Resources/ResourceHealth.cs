namespace ZenvoMex.Contracts.Resources;

/// <summary>
/// The Health column vocabulary. The members mirror the domain's by name; Unknown is for a health
/// no rule names.
/// </summary>
public enum ResourceHealth
{
    Healthy,
    Progressing,
    Failing,
    Warning,
    Neutral,
    Unknown,
}
