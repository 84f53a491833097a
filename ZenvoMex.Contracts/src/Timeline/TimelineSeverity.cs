namespace ZenvoMex.Contracts.Timeline;

/// <summary>How a timeline entry reads. The members mirror the domain's by name.</summary>
public enum TimelineSeverity
{
    Normal,
    Warning,
    Error,
}
