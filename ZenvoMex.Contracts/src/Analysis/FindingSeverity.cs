namespace ZenvoMex.Contracts.Analysis;

/// <summary>
/// How serious a finding is. The members mirror the domain's by name.
/// </summary>
public enum FindingSeverity
{
    Error,
    Warning,
    Information,
}
